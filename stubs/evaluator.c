/* Stand-in for the maker's MAPDL result evaluator (Melmedex.Study.Proxies.Mapdl.Exploration.Evaluator.dll): it reads
   a text result file (README) and writes the volume as a text grid of R x R x R voxels. useNodalAverages, unitSystem
   and regionCatalog are not used: the location number already says where nodal averaging applies. */
#include <iconv.h>
#include <stdio.h>
#include <string.h>
#include "listcpp.c"

#define R 4

typedef struct { unsigned set; char field[64]; int location, body, n; double p[3], v[9]; } Sample;

static Sample *samples;
static int sampleCount;
static double origin[3], half[3], basis[9];
static L *fields, *resultSets, *locations, *scoping;

static char *text(char *bstr)
{
    size_t n = ((unsigned *)bstr)[-1], m = 2 * n + 1;
    char *s = calloc(1, m), *out = s;
    iconv_t c = iconv_open("UTF-8", "UTF-16LE");
    iconv(c, &bstr, &n, &out, &m);
    iconv_close(c);
    return s;
}

static void error(L *errors, const char *format, const char *name, unsigned number)
{
    char *message = malloc(strlen(format) + strlen(name) + 16);
    sprintf(message, format, name, number);
    add(errors, (Slot){ .s = message });
}

static int takes(int k, Sample *s)
{
    int taken = !scoping->n;
    for (int i = 2; i < scoping->n; i += 4)
        taken |= scoping->items[i].i == s->body;
    for (int a = 0; a < 3; a++)
    {
        double d = 0;
        for (int j = 0; j < 3; j++)
            d += (s->p[j] - origin[j]) * basis[3 * a + j];
        taken &= d <= half[a] && d >= -half[a];
    }
    return taken && !strcmp(s->field, fields->items[k].s) && s->set == resultSets->items[k].i
        && s->location == locations->items[k].i;
}

void CreateVolumeFromOneOrMoreResult(char *exportToFileName, L *packed, char *packedBoundsLengthUnit, L *ids,
    L *variables, L *quantities, L *units, L *sets, L *resultDataTypes, L *useNodalAverages, char *resultFileName,
    L *scopingRefData, int unitSystem, void *regionCatalog, L **numComponents, L **minComponentsLists,
    L **maxComponentsLists, L **errors)
{
    L *mins = *minComponentsLists = CreateListCpp(), *maxs = *maxComponentsLists = CreateListCpp();
    *numComponents = CreateListCpp();
    *errors = CreateListCpp();
    fields = variables, resultSets = sets, locations = resultDataTypes, scoping = scopingRefData;
    char *unit = text(packedBoundsLengthUnit), *file = text(resultFileName), line[1024], *p, *q;
    double scale = !strcmp(unit, "m") ? 1 : !strcmp(unit, "cm") ? 0.01 : !strcmp(unit, "mm") ? 0.001 : 0;
    if (!scale)
        error(*errors, "Unknown bounds length unit '%s'", unit, 0);
    FILE *in = fopen(file, "r");
    if (!in)
        error(*errors, "Cannot open result file '%s'", file, 0);
    if (!scale || !in)
        return;
    Sample s, *t, *end;
    for (sampleCount = 0; fgets(line, sizeof line, in);)
    {
        int k;
        if (sscanf(line, "%u %63s %d %d %lf %lf %lf%n", &s.set, s.field, &s.location, &s.body, s.p, s.p + 1, s.p + 2, &k) < 7)
            continue;
        for (s.n = 0, p = line + k; s.n < 9 && (s.v[s.n] = strtod(p, &q), q != p); p = q)
            s.n++;
        samples = realloc(samples, ++sampleCount * sizeof s);
        samples[sampleCount - 1] = s;
    }
    fclose(in);
    end = samples + sampleCount;
    for (int a = 0; a < 3; a++)
    {
        double low = 1e300, high = -low;
        for (t = samples; t < end; t++)
            low = t->p[a] < low ? t->p[a] : low, high = t->p[a] > high ? t->p[a] : high;
        origin[a] = packed->n ? packed->items[a].d * scale : (low + high) / 2;
        half[a] = packed->n ? packed->items[3 + a].d * scale : (high - low) / 2;
        for (int j = 0; j < 3; j++)
            basis[3 * a + j] = packed->n ? packed->items[6 + 3 * a + j].d : a == j;
    }
    for (int k = 0; k < variables->n; k++)
    {
        L *min = CreateListCpp(), *max = CreateListCpp();
        int taken = 0;
        for (t = samples; t < end; t++)
            if (takes(k, t))
                for (int c = 0; c < t->n; c++, taken = 1)
                {
                    if (c == min->n)
                        add(min, (Slot){ .d = t->v[c] }), add(max, (Slot){ .d = t->v[c] });
                    min->items[c].d = t->v[c] < min->items[c].d ? t->v[c] : min->items[c].d;
                    max->items[c].d = t->v[c] > max->items[c].d ? t->v[c] : max->items[c].d;
                }
        if (!taken)
            error(*errors, "No sample of '%s' in result set %u", fields->items[k].s, resultSets->items[k].i);
        add(*numComponents, (Slot){ .i = min->n });
        add(mins, (Slot){ .l = min });
        add(maxs, (Slot){ .l = max });
    }
    FILE *out = fopen(file = text(exportToFileName), "w");
    if (!out)
    {
        error(*errors, "Cannot write volume file '%s'", file, 0);
        return;
    }
    for (int k = 0; k < variables->n; k++)
        fprintf(out, "# variable %lld %s %s %s\n", ids->items[k].i, fields->items[k].s, quantities->items[k].s, units->items[k].s);
    for (int v = 0; v < R * R * R; v++)
    {
        double c[3];
        for (int j = 0; j < 3; j++)
        {
            c[j] = origin[j];
            for (int a = 0, f = v; a < 3; a++, f /= R)
                c[j] += ((f % R + 0.5) * 2 / R - 1) * half[a] * basis[3 * a + j];
        }
        fprintf(out, "%g %g %g", c[0], c[1], c[2]);
        for (int k = 0; k < variables->n; k++)
        {
            Sample *nearest = 0;
            double best = 1e300;
            for (t = samples; t < end; t++)
                if (takes(k, t))
                {
                    double d = 0;
                    for (int j = 0; j < 3; j++)
                        d += (t->p[j] - c[j]) * (t->p[j] - c[j]);
                    if (d < best)
                        best = d, nearest = t;
                }
            for (int j = 0; nearest && j < nearest->n; j++)
                fprintf(out, " %g", nearest->v[j]);
        }
        fputc('\n', out);
    }
    fclose(out);
}
