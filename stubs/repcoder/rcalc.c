/* Stand-in for the native report and calculation engine (repcoder64.dll): the calculator, rcalc_*.
 * Not the real engine: a small interpreter of the calc procedure language that README.md describes. */
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <setjmp.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "repcoder.h"

enum { T_INTEGER = 1, T_NUMERIC, T_DOUBLE, T_VARCHAR, T_DATE, T_TIMESTAMP };  /* declared types */
enum { K_NUM, K_TEXT, K_DATE, K_TS };                                         /* kinds of computed values */
enum { OP_NUM, OP_STR, OP_DATE, OP_TS, OP_IN, OP_OUT, OP_ADD, OP_SUB, OP_MUL, OP_DIV, OP_CAT, OP_NEG };
enum { TK_END, TK_NAME, TK_NUM, TK_STR, TK_CAT, TK_CHAR };

#define DAY_MS 86400000LL

static const char *kind_names[] = { "number", "text", "date", "timestamp" };
static const char *op_names[] = { "", "", "", "", "", "", "+", "-", "*", "/", "||", "NEG" };

typedef struct { int op, ref; double num; int64_t t; char *text; } Code;  /* one postfix step */

typedef struct {
    char *name;
    int type, prec, scale, len;   /* NUMERIC(prec,scale), VARCHAR(len) */
    Code *code;                   /* outputs: the expression in postfix */
    int ncode;
    int null;
    int64_t i;                    /* INTEGER, NUMERIC scaled by 10^scale, DATE and TIMESTAMP in ms */
    double d;                     /* DOUBLE PRECISION */
    char *s;                      /* VARCHAR */
} Field;

typedef struct { int state; void *status; Field *in, *out; int nin, nout; } Calc;

typedef struct { int null, kind, scale; double d; int64_t t; char *s; } Value;  /* scale -1: no fixed decimals */

typedef struct {
    const char *p;
    int line, tok;
    char ch, *text;
    size_t cap;
    Calc *calc;
    Field *cur;
    int visible;                  /* outputs before the one being compiled */
    jmp_buf fail;
    char *err;
} Parser;

static Calc **calcs;
static int ncalcs;
static pthread_mutex_t calcs_lock = PTHREAD_MUTEX_INITIALIZER;
static char *error_text;

static void set_error(char *text)
{
    free(error_text);
    error_text = text;
}

static Calc *get(int h)
{
    pthread_mutex_lock(&calcs_lock);
    Calc *c = h > 0 && h <= ncalcs ? calcs[h - 1] : NULL;
    pthread_mutex_unlock(&calcs_lock);
    return c;
}

static int add(Calc *c)
{
    pthread_mutex_lock(&calcs_lock);
    calcs = realloc(calcs, (ncalcs + 1) * sizeof *calcs);
    calcs[ncalcs++] = c;
    int h = ncalcs;
    pthread_mutex_unlock(&calcs_lock);
    return h;
}

/* ---- dates: milliseconds since 1970-01-01, proleptic Gregorian ---- */

static int64_t floordiv(int64_t a, int64_t b)
{
    return a / b - (a % b != 0 && (a < 0) != (b < 0));
}

static int64_t days_from_civil(int64_t y, int m, int d)
{
    y -= m <= 2;
    int64_t era = floordiv(y, 400), yoe = y - era * 400;
    int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

/* Splits a packed value into year, month, day, hour, minute, second, millisecond. */
static void split_time(int64_t t, int part[7])
{
    int64_t z = floordiv(t, DAY_MS), ms = t - z * DAY_MS;
    z += 719468;
    int64_t era = floordiv(z, 146097), doe = z - era * 146097;
    int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100), mp = (5 * doy + 2) / 153;
    part[2] = (int)(doy - (153 * mp + 2) / 5 + 1);
    part[1] = (int)(mp < 10 ? mp + 3 : mp - 9);
    part[0] = (int)(yoe + era * 400 + (part[1] <= 2));
    part[3] = (int)(ms / 3600000);
    part[4] = (int)(ms / 60000 % 60);
    part[5] = (int)(ms / 1000 % 60);
    part[6] = (int)(ms % 1000);
}

static char *time_text(int64_t t, int ts)
{
    int p[7];
    split_time(t, p);
    if (!ts) return format("%04d-%02d-%02d", p[0], p[1], p[2]);
    return format("%04d-%02d-%02d %02d:%02d:%02d.%03d", p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
}

static int digits(const char **p, int n, int *out)
{
    *out = 0;
    for (int k = 0; k < n; k++, (*p)++) {
        if (!isdigit((unsigned char)**p)) return 0;
        *out = *out * 10 + **p - '0';
    }
    return 1;
}

/* DATE: YYYY-MM-DD; TIMESTAMP: YYYY-MM-DD[ hh:mm[:ss[.mmm]]] */
static int parse_time(const char *s, int ts, int64_t *out)
{
    static const int month_days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int y, mo, d, h = 0, mi = 0, sec = 0, ms = 0;
    const char *p = s;
    if (!digits(&p, 4, &y) || *p++ != '-' || !digits(&p, 2, &mo) || *p++ != '-' || !digits(&p, 2, &d)) return 0;
    if (ts && *p == ' ') {
        while (*p == ' ') p++;
        if (!digits(&p, 2, &h) || *p++ != ':' || !digits(&p, 2, &mi)) return 0;
        if (*p == ':') {
            p++;
            if (!digits(&p, 2, &sec)) return 0;
            if (*p == '.') {
                int n = 0;
                for (p++; n < 3 && isdigit((unsigned char)*p); n++) ms = ms * 10 + *p++ - '0';
                if (!n) return 0;
                for (; n < 3; n++) ms *= 10;
            }
        }
    }
    int leap = y % 4 == 0 && (y % 100 != 0 || y % 400 == 0);
    if (*p || mo < 1 || mo > 12 || d < 1 || d > month_days[mo - 1] + (mo == 2 && leap) || h > 23 || mi > 59 || sec > 59)
        return 0;
    *out = days_from_civil(y, mo, d) * DAY_MS + ((h * 60 + mi) * 60 + sec) * 1000LL + ms;
    return 1;
}

/* ---- numbers ---- */

static double pow10i(int n)
{
    double p = 1;
    while (n-- > 0) p *= 10;
    return p;
}

/* The value taken to 15 significant digits where it differs from them only by binary noise, so that
 * a product such as 1.005 * 100 counts as the 100.5 it stands for. */
static double decimal15(double x)
{
    if (!isfinite(x)) return x;
    char *t = format("%.15g", x);
    double y = strtod(t, NULL);
    free(t);
    return fabs(y - x) <= fabs(x) * 1e-15 ? y : x;
}

/* Rounds half away from zero. */
static double round_half(double x)
{
    double a = floor(fabs(decimal15(x)) + 0.5);
    return x < 0 ? -a : a;
}

static int parse_number(const char *s, double *out)
{
    const char *p = s;
    int n = 0;
    if (*p == '+' || *p == '-') p++;
    for (; isdigit((unsigned char)*p); p++) n++;
    if (*p == '.')
        for (p++; isdigit((unsigned char)*p); p++) n++;
    if (!n) return 0;
    if (*p == 'e' || *p == 'E') {
        p++;
        if (*p == '+' || *p == '-') p++;
        if (!isdigit((unsigned char)*p)) return 0;
        while (isdigit((unsigned char)*p)) p++;
    }
    if (*p) return 0;
    *out = strtod(s, NULL);
    return 1;
}

static char *numeric_text(int64_t v, int scale)
{
    if (!scale) return format("%lld", (long long)v);
    uint64_t u = v < 0 ? -(uint64_t)v : (uint64_t)v, p = (uint64_t)pow10i(scale);
    return format("%s%llu.%0*llu", v < 0 ? "-" : "", (unsigned long long)(u / p), scale, (unsigned long long)(u % p));
}

static int chars(const char *s)
{
    int n = 0;
    for (; *s; s++) n += (*s & 0xC0) != 0x80;
    return n;
}

/* ---- fields and values ---- */

static int type_kind(int type)
{
    return type == T_VARCHAR ? K_TEXT : type == T_DATE ? K_DATE : type == T_TIMESTAMP ? K_TS : K_NUM;
}

static char *type_name(Field *f)
{
    switch (f->type) {
    case T_INTEGER: return format("INTEGER");
    case T_NUMERIC: return format("NUMERIC(%d,%d)", f->prec, f->scale);
    case T_DOUBLE: return format("DOUBLE PRECISION");
    case T_VARCHAR: return format("VARCHAR(%d)", f->len);
    case T_DATE: return format("DATE");
    default: return format("TIMESTAMP");
    }
}

static char *field_text(Field *f)
{
    if (f->null) return NULL;
    switch (f->type) {
    case T_INTEGER: return format("%lld", (long long)f->i);
    case T_NUMERIC: return numeric_text(f->i, f->scale);
    case T_DOUBLE: return format("%.15g", f->d);
    case T_VARCHAR: return format("%s", f->s);
    default: return time_text(f->i, f->type == T_TIMESTAMP);
    }
}

static double field_double(Field *f)
{
    if (f->null) return 0;
    return f->type == T_INTEGER ? (double)f->i : f->type == T_NUMERIC ? f->i / pow10i(f->scale)
         : f->type == T_DOUBLE ? f->d : 0;
}

static Value load(Field *f)
{
    Value v = { f->null, type_kind(f->type), f->type == T_INTEGER ? 0 : f->type == T_NUMERIC ? f->scale : -1 };
    if (f->null) return v;
    v.d = field_double(f);
    v.t = f->i;
    if (f->type == T_VARCHAR) v.s = format("%s", f->s);
    return v;
}

static char *value_text(Value *v)
{
    switch (v->kind) {
    case K_NUM: return v->scale >= 0 ? format("%.*f", v->scale, v->d) : format("%.15g", v->d);
    case K_TEXT: return format("%s", v->s);
    default: return time_text(v->t, v->kind == K_TS);
    }
}

static void clear(Field *f)
{
    free(f->s);
    f->s = NULL;
    f->null = 1;
    f->i = 0;
    f->d = 0;
}

/* Converts v to the declared type of f; returns the error text when it does not fit. */
static char *store(Field *f, Value *v)
{
    clear(f);
    if (v->null) return NULL;
    char *err = NULL, *text = value_text(v), *type = type_name(f);
    double r;
    switch (f->type) {
    case T_INTEGER:
        r = round_half(v->d);
        if (r >= -2147483648.0 && r <= 2147483647.0) f->i = (int64_t)r;
        else err = format("value %s does not fit %s", text, type);
        break;
    case T_NUMERIC:
        r = round_half(v->d * pow10i(f->scale));
        if (fabs(r) < pow10i(f->prec)) f->i = (int64_t)r;
        else err = format("value %s does not fit %s", text, type);
        break;
    case T_DOUBLE:
        if (isfinite(v->d)) f->d = v->d;
        else err = format("value %s does not fit %s", text, type);
        break;
    case T_VARCHAR:
        if (chars(text) <= f->len) { f->s = text; text = NULL; }
        else err = format("text of %d characters does not fit %s", chars(text), type);
        break;
    default:
        f->i = f->type == T_DATE ? floordiv(v->t, DAY_MS) * DAY_MS : v->t;
    }
    f->null = err != NULL;
    free(text);
    free(type);
    return err;
}

static char *convert_input(Field *f, const char *text)
{
    const char *b = text ? text : "", *e = b + strlen(b);
    if (f->type != T_VARCHAR) {
        while (isspace((unsigned char)*b)) b++;
        while (e > b && isspace((unsigned char)e[-1])) e--;
    }
    char *t = format("%.*s", (int)(e - b), b), *err = NULL;
    Value v = { !*t, type_kind(f->type), -1 };
    int ok = 1;
    if (!v.null && v.kind == K_NUM) ok = parse_number(t, &v.d);
    else if (!v.null && v.kind == K_TEXT) v.s = t;
    else if (!v.null) ok = parse_time(t, v.kind == K_TS, &v.t);
    if (ok) err = store(f, &v);
    else {
        char *type = type_name(f);
        err = format("'%s' is not a valid %s", t, type);
        free(type);
    }
    free(t);
    return err;
}

/* ---- the compiler ---- */

static void fail(Parser *ps, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    char *msg = vformat(fmt, ap);
    va_end(ap);
    ps->err = format("line %d: %s", ps->line, msg);
    free(msg);
    longjmp(ps->fail, 1);
}

static void put(Parser *ps, size_t n, char c)
{
    if (n >= ps->cap) ps->text = realloc(ps->text, ps->cap = ps->cap ? ps->cap * 2 : 64);
    ps->text[n] = c;
}

static int word_char(char c)
{
    return isalnum((unsigned char)c) || c == '_' || (unsigned char)c >= 0x80;
}

static void next(Parser *ps)
{
    const char *p = ps->p;
    for (;;) {
        for (; isspace((unsigned char)*p); p++)
            if (*p == '\n') ps->line++;
        if (p[0] != '-' || p[1] != '-') break;
        while (*p && *p != '\n') p++;
    }
    size_t n = 0;
    ps->p = p;
    if (!*p) ps->tok = TK_END;
    else if (word_char(*p) && !isdigit((unsigned char)*p)) {
        while (word_char(*p)) put(ps, n++, *p++);
        ps->tok = TK_NAME;
    } else if (isdigit((unsigned char)*p) || (*p == '.' && isdigit((unsigned char)p[1]))) {
        while (isdigit((unsigned char)*p)) put(ps, n++, *p++);
        if (*p == '.')
            for (put(ps, n++, *p++); isdigit((unsigned char)*p);) put(ps, n++, *p++);
        if ((*p == 'e' || *p == 'E') && (isdigit((unsigned char)p[1]) ||
            ((p[1] == '+' || p[1] == '-') && isdigit((unsigned char)p[2])))) {
            put(ps, n++, *p++);
            put(ps, n++, *p++);
            while (isdigit((unsigned char)*p)) put(ps, n++, *p++);
        }
        ps->tok = TK_NUM;
    } else if (*p == '\'') {
        for (p++;; p++) {
            if (!*p) fail(ps, "text literal is not closed");
            if (*p == '\'' && *++p != '\'') break;
            if (*p == '\n') ps->line++;
            put(ps, n++, *p);
        }
        ps->tok = TK_STR;
    } else if (p[0] == '|' && p[1] == '|') {
        put(ps, n++, *p++);
        put(ps, n++, *p++);
        ps->tok = TK_CAT;
    } else {
        ps->ch = *p;
        put(ps, n++, *p++);
        ps->tok = TK_CHAR;
    }
    put(ps, n, 0);
    ps->p = p;
}

static const char *found(Parser *ps)
{
    return ps->tok == TK_END ? "end of text" : ps->text;
}

static int is_word(Parser *ps, const char *w)
{
    return ps->tok == TK_NAME && !strcasecmp(ps->text, w);
}

static int is_char(Parser *ps, char c)
{
    return ps->tok == TK_CHAR && ps->ch == c;
}

static void expect(Parser *ps, char c)
{
    if (!is_char(ps, c)) fail(ps, "'%c' expected, found '%s'", c, found(ps));
    next(ps);
}

static int int_arg(Parser *ps)
{
    if (ps->tok != TK_NUM || strspn(ps->text, "0123456789") != strlen(ps->text) || strlen(ps->text) > 6)
        fail(ps, "whole number expected, found '%s'", found(ps));
    int n = atoi(ps->text);
    next(ps);
    return n;
}

static void parse_type(Parser *ps, Field *f)
{
    if (is_word(ps, "INTEGER")) f->type = T_INTEGER;
    else if (is_word(ps, "DATE")) f->type = T_DATE;
    else if (is_word(ps, "TIMESTAMP")) f->type = T_TIMESTAMP;
    else if (is_word(ps, "DOUBLE")) {
        next(ps);
        if (!is_word(ps, "PRECISION")) fail(ps, "PRECISION expected after DOUBLE, found '%s'", found(ps));
        f->type = T_DOUBLE;
    } else if (is_word(ps, "NUMERIC")) {
        f->type = T_NUMERIC;
        next(ps);
        expect(ps, '(');
        f->prec = int_arg(ps);
        expect(ps, ',');
        f->scale = int_arg(ps);
        if (f->prec < 1 || f->prec > 18 || f->scale > f->prec)
            fail(ps, "NUMERIC(%d,%d) is not a valid type", f->prec, f->scale);
        expect(ps, ')');
        return;
    } else if (is_word(ps, "VARCHAR")) {
        f->type = T_VARCHAR;
        next(ps);
        expect(ps, '(');
        f->len = int_arg(ps);
        if (f->len < 1) fail(ps, "VARCHAR(0) is not a valid type");
        expect(ps, ')');
        return;
    } else fail(ps, "unknown type '%s'", found(ps));
    next(ps);
}

/* Finds a name among the inputs and the visible outputs; sets op and ref. */
static int find(Parser *ps, const char *name, int *op, int *ref)
{
    for (int i = 0; i < ps->calc->nin; i++)
        if (!strcasecmp(ps->calc->in[i].name, name)) { *op = OP_IN; *ref = i; return 1; }
    for (int i = 0; i < ps->visible; i++)
        if (!strcasecmp(ps->calc->out[i].name, name)) { *op = OP_OUT; *ref = i; return 1; }
    return 0;
}

static void emit(Parser *ps, Code c)
{
    Field *f = ps->cur;
    f->code = realloc(f->code, (f->ncode + 1) * sizeof(Code));
    f->code[f->ncode++] = c;
}

static int result_kind(int op, int a, int b)
{
    if (op == OP_CAT) return K_TEXT;
    if (a == K_NUM && b == K_NUM) return K_NUM;
    if (op == OP_ADD && a == K_NUM && b >= K_DATE) return b;
    if ((op == OP_ADD || op == OP_SUB) && a >= K_DATE && b == K_NUM) return a;
    if (op == OP_SUB && a >= K_DATE && b >= K_DATE) return K_NUM;
    return -1;
}

static int parse_cat(Parser *ps);

static int parse_primary(Parser *ps)
{
    Code c = { 0 };
    int kind, ts = is_word(ps, "TIMESTAMP");
    const char *after = ps->p;
    while (isspace((unsigned char)*after)) after++;
    if (is_char(ps, '(')) {
        next(ps);
        kind = parse_cat(ps);
        expect(ps, ')');
        return kind;
    }
    if (ps->tok == TK_NUM) {
        c = (Code){ OP_NUM, 0, strtod(ps->text, NULL), 0, format("%s", ps->text) };
        kind = K_NUM;
    } else if (ps->tok == TK_STR) {
        c = (Code){ OP_STR, 0, 0, 0, format("%s", ps->text) };
        kind = K_TEXT;
    } else if ((ts || is_word(ps, "DATE")) && *after == '\'') {
        next(ps);
        if (!parse_time(ps->text, ts, &c.t)) fail(ps, "'%s' is not a valid %s", ps->text, ts ? "TIMESTAMP" : "DATE");
        c.op = ts ? OP_TS : OP_DATE;
        kind = ts ? K_TS : K_DATE;
    } else if (ps->tok == TK_NAME) {
        if (!find(ps, ps->text, &c.op, &c.ref)) fail(ps, "unknown name '%s'", ps->text);
        kind = type_kind((c.op == OP_IN ? ps->calc->in : ps->calc->out)[c.ref].type);
    } else fail(ps, "expression expected, found '%s'", found(ps));
    emit(ps, c);
    next(ps);
    return kind;
}

static int parse_unary(Parser *ps)
{
    if (!is_char(ps, '-')) return parse_primary(ps);
    next(ps);
    int kind = parse_unary(ps);
    if (kind != K_NUM) fail(ps, "cannot apply - to %s", kind_names[kind]);
    emit(ps, (Code){ OP_NEG });
    return K_NUM;
}

static int combine(Parser *ps, int op, int a, int b)
{
    int kind = result_kind(op, a, b);
    if (kind < 0) fail(ps, "cannot apply %s to %s and %s", op_names[op], kind_names[a], kind_names[b]);
    emit(ps, (Code){ op });
    return kind;
}

static int parse_mul(Parser *ps)
{
    int kind = parse_unary(ps);
    while (is_char(ps, '*') || is_char(ps, '/')) {
        int op = ps->ch == '*' ? OP_MUL : OP_DIV;
        next(ps);
        kind = combine(ps, op, kind, parse_unary(ps));
    }
    return kind;
}

static int parse_add(Parser *ps)
{
    int kind = parse_mul(ps);
    while (is_char(ps, '+') || is_char(ps, '-')) {
        int op = ps->ch == '+' ? OP_ADD : OP_SUB;
        next(ps);
        kind = combine(ps, op, kind, parse_mul(ps));
    }
    return kind;
}

static int parse_cat(Parser *ps)
{
    int kind = parse_add(ps);
    while (ps->tok == TK_CAT) {
        next(ps);
        kind = combine(ps, OP_CAT, kind, parse_add(ps));
    }
    return kind;
}

static void parse(Parser *ps)
{
    Calc *c = ps->calc;
    for (next(ps); ps->tok != TK_END; expect(ps, ';')) {
        int out = is_word(ps, "OUTPUT"), op, ref;
        if (!out && !is_word(ps, "INPUT")) fail(ps, "INPUT or OUTPUT expected, found '%s'", found(ps));
        next(ps);
        if (ps->tok != TK_NAME) fail(ps, "name expected, found '%s'", found(ps));
        ps->visible = c->nout;
        if (find(ps, ps->text, &op, &ref)) fail(ps, "'%s' is declared twice", ps->text);
        Field **list = out ? &c->out : &c->in;
        int *count = out ? &c->nout : &c->nin;
        *list = realloc(*list, (*count + 1) * sizeof(Field));
        ps->cur = &(*list)[(*count)++];
        *ps->cur = (Field){ format("%s", ps->text) };
        ps->cur->null = 1;
        next(ps);
        parse_type(ps, ps->cur);
        if (!out) continue;
        expect(ps, '=');
        int kind = parse_cat(ps), type = ps->cur->type;
        if (type_kind(type) != kind && type != T_VARCHAR && !(type_kind(type) >= K_DATE && kind >= K_DATE)) {
            char *name = type_name(ps->cur);
            fail(ps, "cannot assign %s to %s output %s", kind_names[kind], name, ps->cur->name);
        }
    }
}

static void free_fields(Field *f, int n)
{
    for (int i = 0; i < n; i++) {
        for (int k = 0; k < f[i].ncode; k++) free(f[i].code[k].text);
        free(f[i].code);
        free(f[i].name);
        free(f[i].s);
    }
    free(f);
}

static void free_program(Calc *c)
{
    free_fields(c->in, c->nin);
    free_fields(c->out, c->nout);
    c->in = c->out = NULL;
    c->nin = c->nout = 0;
}

static void status(int h, Calc *c, const char *what, int ok)
{
    if (c->status)
        fprintf(stderr, "calc %d: %s %s, %d inputs, %d outputs\n", h, what, ok ? "done" : "failed", c->nin, c->nout);
}

static int compile_text(int h, Calc *c, const char *source)
{
    Parser ps = { source, 1 };
    ps.calc = c;
    free_program(c);
    if (setjmp(ps.fail)) {
        free(ps.text);
        free_program(c);
        c->state = 1;
        set_error(ps.err);
        status(h, c, "compile", 0);
        return 0;
    }
    parse(&ps);
    free(ps.text);
    c->state = 2;
    set_error(NULL);
    status(h, c, "compile", 1);
    return 1;
}

/* ---- execution ---- */

/* Applies a binary operator to a and b, leaving the result in a; 0 on division by zero. */
static int apply(int op, Value *a, Value *b)
{
    Value r = { a->null || b->null, result_kind(op, a->kind, b->kind), -1 };
    if (r.null) {
        free(a->s);
        *a = r;
        return 1;
    }
    if (op == OP_CAT) {
        char *x = value_text(a), *y = value_text(b);
        r.s = format("%s%s", x, y);
        free(x);
        free(y);
    } else if (r.kind == K_NUM && a->kind >= K_DATE) r.d = (double)(a->t - b->t) / DAY_MS;
    else if (r.kind >= K_DATE) {
        Value *t = a->kind >= K_DATE ? a : b;
        double days = t == a ? b->d : a->d;
        if (op == OP_SUB) days = -days;
        r.t = t->t + (r.kind == K_DATE ? (int64_t)decimal15(days) * DAY_MS : llround(days * DAY_MS));
    } else if (op == OP_DIV && b->d == 0) return 0;
    else r.d = op == OP_ADD ? a->d + b->d : op == OP_SUB ? a->d - b->d : op == OP_MUL ? a->d * b->d : a->d / b->d;
    free(a->s);
    *a = r;
    return 1;
}

/* Computes output f; returns 0 on division by zero. */
static int evaluate(Calc *c, Field *f, Value *result)
{
    Value *st = calloc(f->ncode, sizeof(Value));
    int sp = 0, ok = 1;
    for (int k = 0; k < f->ncode && ok; k++) {
        Code *x = &f->code[k];
        Value v = { 0, x->op == OP_STR ? K_TEXT : x->op == OP_DATE ? K_DATE : x->op == OP_TS ? K_TS : K_NUM, -1, x->num, x->t };
        switch (x->op) {
        case OP_STR: v.s = format("%s", x->text); /* fall through */
        case OP_NUM: case OP_DATE: case OP_TS: st[sp++] = v; break;
        case OP_IN: st[sp++] = load(&c->in[x->ref]); break;
        case OP_OUT: st[sp++] = load(&c->out[x->ref]); break;
        case OP_NEG: st[sp - 1].d = 0.0 - st[sp - 1].d; break;
        default:
            ok = apply(x->op, &st[sp - 2], &st[sp - 1]);
            free(st[--sp].s);
        }
    }
    *result = ok ? st[0] : (Value){ 1 };
    for (int k = ok; k < sp; k++) free(st[k].s);
    free(st);
    return ok;
}

static int run(int h, int n, char **values)
{
    Calc *c = get(h);
    char *err = NULL;
    int i;
    if (!c) { set_error(format("calc handle %d is not valid", h)); return 0; }
    if (c->state < 2) err = format("the calc procedure is not compiled");
    else if (n > c->nin) err = format("%d input values given for %d inputs", n, c->nin);
    for (i = 0; i < c->nin; i++) clear(&c->in[i]);
    for (i = 0; i < c->nout; i++) clear(&c->out[i]);
    for (i = 0; !err && i < c->nin; i++) {
        char *e = convert_input(&c->in[i], i < n ? values[i] : NULL);
        if (e) err = format("input %d %s: %s", i + 1, c->in[i].name, e);
        free(e);
    }
    for (i = 0; !err && i < c->nout; i++) {
        Value v;
        char *e = evaluate(c, &c->out[i], &v) ? store(&c->out[i], &v) : format("division by zero");
        free(v.s);
        if (e) err = format("output %d %s: %s", i + 1, c->out[i].name, e);
        free(e);
    }
    if (err) {
        for (i = 0; i < c->nout; i++) clear(&c->out[i]);
        if (c->state == 3) c->state = 2;
    } else c->state = 3;
    set_error(err);
    status(h, c, "execute", !err);
    return !err;
}

/* ---- entry points ---- */

EXPORT int rcalc_alloc_handle(void)
{
    Calc *c = calloc(1, sizeof(Calc));
    c->state = 1;
    return add(c);
}

EXPORT int rcalc_copy_handle(int h)
{
    Calc *c = get(h);
    if (!c) return 0;
    Calc *d = malloc(sizeof(Calc));
    *d = *c;
    Field *lists[2] = { c->in, c->out };
    int counts[2] = { c->nin, c->nout };
    for (int l = 0; l < 2; l++) {
        Field *copy = malloc((counts[l] + 1) * sizeof(Field));
        for (int i = 0; i < counts[l]; i++) {
            Field *f = &copy[i];
            *f = lists[l][i];
            f->name = format("%s", f->name);
            f->s = f->s ? format("%s", f->s) : NULL;
            f->code = malloc((f->ncode + 1) * sizeof(Code));
            for (int k = 0; k < f->ncode; k++) {
                f->code[k] = lists[l][i].code[k];
                if (f->code[k].text) f->code[k].text = format("%s", f->code[k].text);
            }
        }
        if (l) d->out = copy; else d->in = copy;
    }
    return add(d);
}

EXPORT int rcalc_free_handle(int h)
{
    pthread_mutex_lock(&calcs_lock);
    Calc *c = h > 0 && h <= ncalcs ? calcs[h - 1] : NULL;
    if (c) calcs[h - 1] = NULL;
    pthread_mutex_unlock(&calcs_lock);
    if (!c) return 0;
    free_program(c);
    free(c);
    return 1;
}

EXPORT int rcalc_get_state(int h) { Calc *c = get(h); return c ? c->state : 0; }
EXPORT int rcalc_is_valid(int h) { return rcalc_get_state(h) >= 1; }
EXPORT int rcalc_is_compiled(int h) { return rcalc_get_state(h) >= 2; }
EXPORT int rcalc_is_executed(int h) { return rcalc_get_state(h) == 3; }

EXPORT void rcalc_set_status_window(int h, void *window)
{
    Calc *c = get(h);
    if (c) c->status = window;
}

EXPORT int rcalc_compile(int h, const wchar16 *source)
{
    Calc *c = get(h);
    if (!c) { set_error(format("calc handle %d is not valid", h)); return 0; }
    char *text = utf8_from16(source);
    int ok = compile_text(h, c, text);
    free(text);
    return ok;
}

EXPORT int rcalc_compile_file(int h, const wchar16 *name, int fmt)
{
    Calc *c = get(h);
    char *path = file_name(name), *text = fmt == 0 ? read_file(path) : NULL;
    int ok = 0;
    if (!c) set_error(format("calc handle %d is not valid", h));
    else if (fmt != 0) set_error(format("file format %d is not known", fmt));
    else if (!text) set_error(format("cannot read the file '%s'", path));
    else ok = compile_text(h, c, text);
    free(text);
    free(path);
    return ok;
}

EXPORT int rcalc_execute(int h, int n, const wchar16 **values)
{
    char **v = calloc(n > 0 ? n : 1, sizeof(char *));
    for (int i = 0; i < n; i++) v[i] = values && values[i] ? utf8_from16(values[i]) : NULL;
    int ok = run(h, n, v);
    for (int i = 0; i < n; i++) free(v[i]);
    free(v);
    return ok;
}

EXPORT int rcalc_execute2(int h, const wchar16 *values, const wchar16 *separator)
{
    char *text = utf8_from16(values), *sep = utf8_from16(separator), *p = text;
    char **v = NULL;
    int n = 0;
    while (*text) {
        char *end = *sep ? strstr(p, sep) : NULL;
        v = realloc(v, (n + 1) * sizeof(char *));
        v[n++] = end ? format("%.*s", (int)(end - p), p) : format("%s", p);
        if (!end) break;
        p = end + strlen(sep);
    }
    int ok = run(h, n, v);
    for (int i = 0; i < n; i++) free(v[i]);
    free(v);
    free(text);
    free(sep);
    return ok;
}

EXPORT int rcalc_get_input_count(int h) { Calc *c = get(h); return c ? c->nin : 0; }
EXPORT int rcalc_get_output_count(int h) { Calc *c = get(h); return c ? c->nout : 0; }

static char *compiled_text(int h, int crlf)
{
    Calc *c = get(h);
    if (!c || c->state < 2) return NULL;
    char *all = format("%s", "");
    for (int l = 0; l < 2; l++)
        for (int i = 0; i < (l ? c->nout : c->nin); i++) {
            Field *f = l ? &c->out[i] : &c->in[i];
            char *type = type_name(f);
            char *line = format("%s%s%s %d %s %s%s", all, *all ? (crlf ? "\r\n" : "\n") : "",
                                l ? "OUTPUT" : "INPUT", i + 1, f->name, type, l ? " :=" : "");
            free(type);
            free(all);
            all = line;
            for (int k = 0; k < f->ncode; k++) {
                Code *x = &f->code[k];
                char *item, *t;
                switch (x->op) {
                case OP_NUM: item = format("%s", x->text); break;
                case OP_IN: item = format("%s", c->in[x->ref].name); break;
                case OP_OUT: item = format("%s", c->out[x->ref].name); break;
                case OP_DATE: case OP_TS:
                    t = time_text(x->t, x->op == OP_TS);
                    item = format("%s '%s'", x->op == OP_TS ? "TIMESTAMP" : "DATE", t);
                    free(t);
                    break;
                case OP_STR:   /* a quote inside the literal is doubled */
                    item = t = malloc(2 * strlen(x->text) + 3);
                    *t++ = '\'';
                    for (const char *q = x->text; *q; q++) { if (*q == '\'') *t++ = '\''; *t++ = *q; }
                    strcpy(t, "'");
                    break;
                default: item = format("%s", op_names[x->op]);
                }
                line = format("%s %s", all, item);
                free(item);
                free(all);
                all = line;
            }
        }
    return all;
}

static int text_len(char *s)
{
    int n = utf16_len(s);
    free(s);
    return n;
}

static int text_copy(char *s, wchar16 *buf, int len)
{
    int ok = copy_to16(s, buf, len);
    free(s);
    return ok;
}

EXPORT int rcalc_get_compiled_text_len(int h, int crlf) { return text_len(compiled_text(h, crlf)); }
EXPORT int rcalc_copy_compiled_text(int h, int crlf, wchar16 *buf, int len) { return text_copy(compiled_text(h, crlf), buf, len); }

static Field *field(int h, int n, int out)
{
    Calc *c = get(h);
    if (!c || n < 1 || n > (out ? c->nout : c->nin)) return NULL;
    return out ? &c->out[n - 1] : &c->in[n - 1];
}

static int f_isnull(Field *f) { return !f || f->null; }
static int f_type(Field *f) { return f ? f->type : 0; }
static int f_scale(Field *f) { return f && f->type == T_NUMERIC ? f->scale : 0; }
static char *f_type_name(Field *f) { return f ? type_name(f) : NULL; }
static char *f_name(Field *f) { return f ? format("%s", f->name) : NULL; }
static char *f_string(Field *f) { return f ? field_text(f) : NULL; }
static double f_double(Field *f) { return f ? field_double(f) : 0; }
static int64_t f_time(Field *f) { return f && !f->null && type_kind(f->type) >= K_DATE ? f->i : 0; }

static int64_t f_numeric(Field *f)
{
    if (!f || f->null) return 0;
    if (f->type == T_INTEGER || f->type == T_NUMERIC) return f->i;
    double r = f->type == T_DOUBLE ? round_half(f->d) : 0;
    return fabs(r) < 9.2e18 ? (int64_t)r : 0;
}

static int f_int(Field *f)
{
    double r = f ? round_half(field_double(f)) : 0;
    return r >= -2147483648.0 && r <= 2147483647.0 ? (int)r : 0;
}

#define BOTH(ret, in_name, out_name, fn) \
    EXPORT ret in_name(int h, int n) { return fn(field(h, n, 0)); } \
    EXPORT ret out_name(int h, int n) { return fn(field(h, n, 1)); }
#define BOTH_TEXT(len_in, len_out, copy_in, copy_out, fn) \
    EXPORT int len_in(int h, int n) { return text_len(fn(field(h, n, 0))); } \
    EXPORT int len_out(int h, int n) { return text_len(fn(field(h, n, 1))); } \
    EXPORT int copy_in(int h, int n, wchar16 *buf, int len) { return text_copy(fn(field(h, n, 0)), buf, len); } \
    EXPORT int copy_out(int h, int n, wchar16 *buf, int len) { return text_copy(fn(field(h, n, 1)), buf, len); }

BOTH(int, rcalc_isnull_input, rcalc_isnull_output, f_isnull)
BOTH(int, rcalc_get_input_type, rcalc_get_output_type, f_type)
BOTH(int, rcalc_get_input_type_numscale, rcalc_get_output_type_numscale, f_scale)
BOTH(double, rcalc_get_input_double, rcalc_get_output_double, f_double)
BOTH(int, rcalc_get_input_int, rcalc_get_output_int, f_int)
BOTH(int64_t, rcalc_get_input_numeric, rcalc_get_output_numeric, f_numeric)
BOTH(int64_t, rcalc_get_input_time, rcalc_get_output_time, f_time)
BOTH_TEXT(rcalc_get_input_type_name_len, rcalc_get_output_type_name_len,
          rcalc_copy_input_type_name, rcalc_copy_output_type_name, f_type_name)
BOTH_TEXT(rcalc_get_input_name_len, rcalc_get_output_name_len, rcalc_copy_input_name, rcalc_copy_output_name, f_name)
BOTH_TEXT(rcalc_get_input_string_len, rcalc_get_output_string_len,
          rcalc_copy_input_string, rcalc_copy_output_string, f_string)

EXPORT int rcalc_get_output_type_textlen(int h, int n)
{
    Field *f = field(h, n, 1);
    return f && f->type == T_VARCHAR ? f->len : 0;
}

EXPORT int rcalc_get_error_text_len(void) { return utf16_len(error_text); }
EXPORT int rcalc_copy_error_text(wchar16 *buf, int len) { return copy_to16(error_text, buf, len); }

/* Stands in for the error dialog: the text goes to standard error. */
EXPORT void rcalc_show_error(void *window)
{
    (void)window;
    if (error_text && *error_text) fprintf(stderr, "%s\n", error_text);
}

static int time_part(int64_t t, int k)
{
    int p[7];
    split_time(t, p);
    return p[k];
}

EXPORT int rcalc_get_year(int64_t t) { return time_part(t, 0); }
EXPORT int rcalc_get_month(int64_t t) { return time_part(t, 1); }
EXPORT int rcalc_get_day(int64_t t) { return time_part(t, 2); }
EXPORT int rcalc_get_hour(int64_t t) { return time_part(t, 3); }
EXPORT int rcalc_get_minute(int64_t t) { return time_part(t, 4); }
EXPORT int rcalc_get_second(int64_t t) { return time_part(t, 5); }
EXPORT int rcalc_get_millisec(int64_t t) { return time_part(t, 6); }
