/* Stand-in for the maker's native list component behind IListCpp: a COM object (IUnknown, then
   Count, Item, Add) holding 64-bit slots; QueryInterface answers any IID, and lists are never freed. */
#include <stdlib.h>

typedef union { long long i; double d; char *s; void *l; } Slot;
typedef struct L L;
typedef struct
{
    int (*queryInterface)(L *self, void *iid, L **result);
    unsigned (*addRef)(L *self);
    unsigned (*release)(L *self);
    int (*count)(L *self, int *result);
    int (*item)(L *self, int index, Slot *result);
    int (*add)(L *self, Slot item);
} Vtable;
struct L { Vtable *vtable; int n; Slot *items; };

static int queryInterface(L *self, void *iid, L **result) { *result = self; return 0; }
static unsigned reference(L *self) { return 1; }
static int count(L *self, int *result) { *result = self->n; return 0; }
static int item(L *self, int index, Slot *result) { *result = self->items[index]; return 0; }

static int add(L *self, Slot item)
{
    self->items = realloc(self->items, ++self->n * sizeof item);
    self->items[self->n - 1] = item;
    return 0;
}

static Vtable vtable = { queryInterface, reference, reference, count, item, add };

L *CreateListCpp(void)
{
    L *list = calloc(1, sizeof *list);
    list->vtable = &vtable;
    return list;
}
