/* Stand-in for the native report and calculation engine (repcoder64.dll): the report host, repc_*.
 * Not the real engine: no designer, viewer or database. It keeps the session and shows each window
 * as one line on standard output; a report form is a file whose first line is its description. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "repcoder.h"

typedef struct { char *name, *form, *desc, *params; } Result;

static struct {
    char *user, *pass, *role, *charset, *logo, *bde_dir;
    int logo_replace, fb_thread_safe, ib_thread_safe, dialog_fonts, lang;
    int demo, open, nresults;
    Result *results;
} session = { .demo = 1 };

static void keep(char **slot, const wchar16 *value)
{
    free(*slot);
    *slot = utf8_from16(value);
}

/* The first line of the form file, or NULL when it can't be read. */
static char *description(const char *path)
{
    char *text = read_file(path);
    if (text) text[strcspn(text, "\r\n")] = 0;
    return text;
}

static char *params_text(int n, const int *numbers, const wchar16 **values)
{
    char *all = format("%s", n > 0 ? "" : "none");
    for (int i = 0; i < n; i++) {
        char *value = utf8_from16(values ? values[i] : NULL);
        char *next = format("%s%s%d=%s", all, i ? " " : "", numbers ? numbers[i] : 0, value);
        free(value);
        free(all);
        all = next;
    }
    return all;
}

static char *packed_text(const wchar16 *parameters)
{
    char *p = utf8_from16(parameters), *text = format("'%s'", p);
    free(p);
    return text;
}

/* Shows one report window; a window that is not modal stays open. Takes params. */
static int window(int modal, const wchar16 *form, int design, const char *record, char *params)
{
    char *path = file_name(form), *desc = description(path);
    int shown = desc != NULL;
    if (shown) {
        printf("report window \"%s\" (%s): %s, %s mode%s, params %s, user %s, role %s\n", desc, path,
               modal ? "modal" : "not modal", design ? "design" : "run", record, params,
               session.user && *session.user ? session.user : "none",
               session.role && *session.role ? session.role : "none");
        fflush(stdout);
        if (!modal) session.open++;
    }
    free(path);
    free(desc);
    free(params);
    return shown;
}

static int open_window(int modal, const wchar16 *form, int record, int design, char *params)
{
    char *rec = format(", record %d", record);
    int ok = window(modal, form, design, rec, params);
    free(rec);
    return ok;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

static void explorer(int modal, const wchar16 *dir, int design, int result_only, char *params)
{
    char *path = file_name(dir);
    printf("report explorer %s: %s, %s mode, params %s\n", path, modal ? "modal" : "not modal",
           design ? "design" : "run", params);
    if (result_only)
        for (int i = 0; i < session.nresults; i++) {
            Result *r = &session.results[i];
            printf("  result %s: %s (form %s, params %s)\n", r->name, r->desc, r->form, r->params);
        }
    else {
        struct dirent **list;
        int n = scandir(*path ? path : ".", &list, NULL, by_name);
        if (n < 0) printf("  the folder cannot be read\n");
        for (int i = 0; i < n; i++) {
            char *file = format("%s/%s", *path ? path : ".", list[i]->d_name), *desc = NULL;
            struct stat st;
            if (list[i]->d_name[0] != '.' && !stat(file, &st) && S_ISREG(st.st_mode)) desc = description(file);
            if (desc) printf("  %s: %s\n", list[i]->d_name, desc);
            free(desc);
            free(file);
            free(list[i]);
        }
        if (n >= 0) free(list);
    }
    fflush(stdout);
    if (!modal) session.open++;
    free(path);
    free(params);
}

static int create_result(const wchar16 *form, const wchar16 *name, const wchar16 *desc, char *params,
                         wchar16 *error, int error_len)
{
    char *path = file_name(form), *form_desc = description(path), *result = utf8_from16(name), *why = NULL;
    if (!form_desc) why = format("the report form '%s' cannot be read", path);
    else if (!*result) why = format("the result name is empty");
    for (int i = 0; !why && i < session.nresults; i++)
        if (!strcmp(session.results[i].name, result)) why = format("the result '%s' already exists", result);
    free(form_desc);
    if (why) {
        copy_to16(why, error, error_len);
        free(why);
        free(path);
        free(result);
        free(params);
        return 0;
    }
    session.results = realloc(session.results, (session.nresults + 1) * sizeof(Result));
    session.results[session.nresults++] = (Result){ result, path, utf8_from16(desc), params };
    return 1;
}

EXPORT int repc_init(void) { return 1; }

EXPORT void repc_exit(void)
{
    for (int i = 0; i < session.nresults; i++) {
        Result *r = &session.results[i];
        free(r->name);
        free(r->form);
        free(r->desc);
        free(r->params);
    }
    free(session.results);
    session.results = NULL;
    session.nresults = 0;
    session.open = 0;
}

EXPORT int repc_open_report(void *hwnd, int modal, const wchar16 *form, int record, int n, const int *numbers,
                            const wchar16 **values, int params_update, int rec_navigate, int design,
                            int allow_design, int allow_update)
{
    (void)hwnd; (void)params_update; (void)rec_navigate; (void)allow_design; (void)allow_update;
    return open_window(modal, form, record, design, params_text(n, numbers, values));
}

EXPORT int repc_open_report2(void *hwnd, int modal, const wchar16 *form, int record, const wchar16 *parameters,
                             int params_update, int rec_navigate, int design, int allow_design, int allow_update)
{
    (void)hwnd; (void)params_update; (void)rec_navigate; (void)allow_design; (void)allow_update;
    return open_window(modal, form, record, design, packed_text(parameters));
}

EXPORT int repc_call_report(void *hwnd, int modal, const wchar16 *form, int design)
{
    (void)hwnd;
    return window(modal, form, design, "", params_text(0, NULL, NULL));
}

EXPORT int repc_call_report_param(void *hwnd, int modal, const wchar16 *form, int design, int n,
                                  const int *numbers, const wchar16 **values, int params_update)
{
    (void)hwnd; (void)params_update;
    return window(modal, form, design, "", params_text(n, numbers, values));
}

EXPORT int repc_call_report_param2(void *hwnd, int modal, const wchar16 *form, int design,
                                   const wchar16 *parameters, int params_update)
{
    (void)hwnd; (void)params_update;
    return window(modal, form, design, "", packed_text(parameters));
}

EXPORT void repc_explorer(void *hwnd, int modal, const wchar16 *dir, int design, int result_only)
{
    (void)hwnd;
    explorer(modal, dir, design, result_only, params_text(0, NULL, NULL));
}

EXPORT void repc_explorer_param(void *hwnd, int modal, const wchar16 *dir, int design, int result_only, int n,
                                const int *numbers, const wchar16 **values, int params_update)
{
    (void)hwnd; (void)params_update;
    explorer(modal, dir, design, result_only, params_text(n, numbers, values));
}

EXPORT int repc_get_report_desc_len(const wchar16 *form)
{
    char *path = file_name(form), *desc = description(path);
    int n = utf16_len(desc);
    free(path);
    free(desc);
    return n;
}

EXPORT int repc_get_report_desc(const wchar16 *form, wchar16 *buf, int len)
{
    char *path = file_name(form), *desc = description(path);
    int ok = copy_to16(desc, buf, len);
    free(path);
    free(desc);
    return ok;
}

EXPORT int repc_get_open_count(void) { return session.open; }
EXPORT int repc_can_exit(void) { return session.open == 0; }

EXPORT void repc_set_user(const wchar16 *user) { keep(&session.user, user); }
EXPORT void repc_set_pass(const wchar16 *pass) { keep(&session.pass, pass); }
EXPORT void repc_set_role(const wchar16 *role) { keep(&session.role, role); }
EXPORT void repc_set_charset(const wchar16 *charset) { keep(&session.charset, charset); }
EXPORT void repc_set_bde_netdir(const wchar16 *dir) { keep(&session.bde_dir, dir); }
EXPORT void repc_set_fbclient_thread_safe(int safe) { session.fb_thread_safe = safe; }
EXPORT void repc_set_ibclient_thread_safe(int safe) { session.ib_thread_safe = safe; }
EXPORT void repc_set_dialog_fonts(int type) { session.dialog_fonts = type; }
EXPORT void repc_set_user_interface_lang(int lang) { session.lang = lang; }

EXPORT void repc_set_logo(const wchar16 *logo, int replace)
{
    keep(&session.logo, logo);
    session.logo_replace = replace;
}

/* The stand-in holds no licence: demo status stays on. */
EXPORT int repc_get_demo(void) { return session.demo; }
EXPORT int repc_set_demo(int demo) { return demo == 1; }

EXPORT int repc_create_result(const wchar16 *form, const wchar16 *name, const wchar16 *desc, wchar16 *error,
                              int error_len)
{
    return create_result(form, name, desc, params_text(0, NULL, NULL), error, error_len);
}

EXPORT int repc_create_result_param(const wchar16 *form, const wchar16 *name, const wchar16 *desc, int n,
                                    const int *numbers, const wchar16 **values, wchar16 *error, int error_len)
{
    return create_result(form, name, desc, params_text(n, numbers, values), error, error_len);
}

/* No database server is reached: only the fields that a setup needs are checked. */
EXPORT int repc_admin_setup(int interbase, const wchar16 *conn, const wchar16 *user, const wchar16 *pass,
                            const wchar16 *project, const wchar16 *db_name, const wchar16 *db_login,
                            const wchar16 *db_pass, const wchar16 *db_role, int verify, int show_error)
{
    (void)user; (void)pass; (void)db_login; (void)db_pass; (void)db_role; (void)verify;
    const char *why = NULL;
    if (!project || !*project) why = "the project name is empty";
    else if (interbase && (!db_name || !*db_name)) why = "the database name is empty";
    else if (!interbase && (!conn || !*conn)) why = "the connection string is empty";
    if (why && show_error) fprintf(stderr, "admin setup: %s\n", why);
    return why == NULL;
}
