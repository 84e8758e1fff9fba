// Stand-in for the maker's Ans.ComponentSystem list component: a list kept in native memory
// (stubs/listcpp.c) behind the COM interface IListCpp, each item a 64-bit slot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ans.ComponentSystem.Interop;

namespace Ans.ComponentSystem.Interop
{
    [ComImport, Guid("3f3ee7a0-f6c8-448d-acbc-2cb61194262d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IListCpp
    {
        int Count();
        long Item(int index);
        void Add(long item);
    }
}

namespace Ans.ComponentSystem
{
    internal static class ListCppNative
    {
        [DllImport("listcpp")]
        internal static extern IListCpp CreateListCpp();
    }

    public class ListCpp<T> : IEnumerable<T>
    {
        public ListCpp() : this(ListCppNative.CreateListCpp())
        {
        }

        public ListCpp(IEnumerable<T> items) : this()
        {
            foreach (var item in items)
                Add(item);
        }

        public ListCpp(IListCpp component)
        {
            Component = component;
        }

        public IListCpp Component { get; }

        public T this[int index]
        {
            get
            {
                var slot = Component.Item(index);
                if (typeof(T) == typeof(double))
                    return (T)(object)BitConverter.Int64BitsToDouble(slot);
                if (typeof(T) == typeof(string))
                    return (T)(object)Marshal.PtrToStringAnsi(new IntPtr(slot));
                if (typeof(T) == typeof(IListCpp))
                    return (T)Marshal.GetObjectForIUnknown(new IntPtr(slot));
                return (T)Convert.ChangeType(slot, typeof(T));
            }
        }

        public void Add(T item)
        {
            object value = item;
            if (value is double number)
                Component.Add(BitConverter.DoubleToInt64Bits(number));
            else if (value is string text)
                Component.Add(Marshal.StringToHGlobalAnsi(text).ToInt64());
            else if (value is IListCpp list)
                Component.Add(Marshal.GetIUnknownForObject(list).ToInt64());
            else
                Component.Add(Convert.ToInt64(value));
        }

        public IEnumerator<T> GetEnumerator() => Enumerable.Range(0, Component.Count()).Select(i => this[i]).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
