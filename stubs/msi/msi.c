/*
 * Stand-in for Windows Installer's msi.dll on Linux (Mono): a small library over Debian's libmsi0
 * (the Wine-derived MSI database library of msitools). It exports the Msi* functions that 010's
 * MSIAPI (CharSet.Unicode: ...W names, UTF-16) and 009's copy (ANSI: ...A names, UTF-8 under Mono)
 * declare, with plain names where no string is passed, over a table of MSIHANDLE numbers.
 * What libmsi lacks is done here on top of it: MsiViewModify (insert, update, assign, replace, delete
 * as parameterised SQL on the view's table and primary keys), MsiGetLastErrorRecord, MsiFormatRecord, MsiRecordDataSize,
 * MsiGetFileHash (MD5). It has no installer engine: no packages, products, components or shortcuts,
 * and no transform generation. msi.targets builds it and maps msi.dll to it with a Mono <dllmap>.
 */
#include <libmsi.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uintptr_t MSIHANDLE;
typedef struct { unsigned size, data[4]; } MSIFILEHASHINFO;

enum { OK = 0, E_INVALID_HANDLE = 6, E_INVALID_PARAMETER = 87, E_OPEN_FAILED = 110, E_BAD_PATHNAME = 161,
       E_MORE_DATA = 234, E_NO_MORE_ITEMS = 259, E_FUNCTION_FAILED = 1627, E_DATATYPE_MISMATCH = 1629,
       E_INVALID_DATATYPE = 1804 };
enum { H_DB = 1, H_VIEW, H_REC, H_SUMINFO };
enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_LPSTR = 30, VT_FILETIME = 64 };
enum { M_INSERT = 1, M_UPDATE, M_ASSIGN, M_REPLACE, M_DELETE = 6, M_INSERT_TEMPORARY };
#define NULL_INT ((int) 0x80000000)

typedef struct {
    int kind;
    gpointer obj;          /* LibmsiDatabase, LibmsiQuery, LibmsiRecord or LibmsiSummaryInfo */
    LibmsiDatabase *db;    /* view: its database; summary: a database opened by path, or NULL */
    char *table;           /* view: the single table of its SELECT, for MsiViewModify */
    guint ncols, nkeys;    /* view: columns, and how many of them are the table's primary key */
    char **names, **types; /* view: column names and MSI types ("s72", "I2", "v0", ...) */
    guint *keys;           /* view: 0-based column index of each primary key */
    GString *kinds;        /* record: per field 'i', 's', 'v' or 0, as last set */
    LibmsiRecord *origin;  /* record fetched from a view: its key values at fetch time, */
    MSIHANDLE view;        /* and that view */
} Handle;

static GHashTable *handles;
static GMutex lock;
static guint last_handle;
static __thread LibmsiRecord *last_error;

static MSIHANDLE add(int kind, gpointer obj)
{
    Handle *h = g_new0(Handle, 1);
    h->kind = kind;
    h->obj = obj;
    g_mutex_lock(&lock);
    if (!handles) handles = g_hash_table_new(NULL, NULL);
    g_hash_table_insert(handles, GUINT_TO_POINTER(++last_handle), h);
    MSIHANDLE id = last_handle;
    g_mutex_unlock(&lock);
    return id;
}

static Handle *get(MSIHANDLE id, int kind)
{
    g_mutex_lock(&lock);
    Handle *h = handles && id ? g_hash_table_lookup(handles, GUINT_TO_POINTER((guint) id)) : NULL;
    g_mutex_unlock(&lock);
    return h && h->kind == kind ? h : NULL;
}

static unsigned set_error(unsigned code, const char *text, const char *sql)
{
    if (last_error) g_object_unref(last_error);
    last_error = libmsi_record_new(sql ? 3 : 2);
    libmsi_record_set_int(last_error, 1, code);
    libmsi_record_set_string(last_error, 2, text);
    if (sql) libmsi_record_set_string(last_error, 3, sql);
    return code;
}

/* Win32 result of a libmsi error, kept as the thread's last error record. */
static unsigned fail(GError *e, unsigned fallback, const char *sql)
{
    static const unsigned codes[] = { 0, 5, 6, 8, 13, 14, 87, 110, 120, 234, 1168, 1246, 1608, 1615, 1616,
                                      1627, 1628, 1629, 1804 };
    unsigned code = fallback;
    if (e && e->domain == LIBMSI_RESULT_ERROR && e->code > 0 && e->code < (int) G_N_ELEMENTS(codes))
        code = codes[e->code];
    set_error(code, e ? e->message : "failed", sql);
    g_clear_error(&e);
    return code;
}

static void set_kind(Handle *r, guint field, char kind)
{
    if (r->kinds->len <= field) g_string_set_size(r->kinds, field + 1);
    r->kinds->str[field] = kind;
}

static MSIHANDLE add_record(LibmsiRecord *rec)
{
    MSIHANDLE id = add(H_REC, rec);
    get(id, H_REC)->kinds = g_string_new_len(NULL, 0);
    return id;
}

/* Copies a UTF-8 value out with the msi.dll buffer rules; wide selects UTF-16 units. */
static unsigned put_string(const char *s, void *buf, unsigned *pcch, int wide)
{
    glong len;
    gunichar2 *w = wide ? g_utf8_to_utf16(s ? s : "", -1, NULL, &len, NULL) : NULL;
    unsigned r = OK, unit = wide ? 2 : 1;
    if (!wide) len = s ? strlen(s) : 0;
    if (buf && !pcch) r = E_INVALID_PARAMETER;
    else if (buf) {
        guint n = *pcch > (unsigned) len ? len : (*pcch ? *pcch - 1 : 0);
        if (*pcch > 0) {
            memcpy(buf, wide ? (void *) w : (void *) s, n * unit);
            memset((char *) buf + n * unit, 0, unit);
        }
        if (*pcch <= (unsigned) len) r = E_MORE_DATA;
    }
    if (pcch) *pcch = len;
    g_free(w);
    return r;
}

static char *utf8(const void *s, int wide)
{
    return !s ? NULL : wide ? g_utf16_to_utf8(s, -1, NULL, NULL, NULL) : g_strdup(s);
}

/* The W and A entry points of a function whose string arguments are converted to UTF-8 first. */
#define WA(ret, name, params, args) \
    ret name##W params { const int wide = 1; args } \
    ret name##A params { const int wide = 0; args }

/* ---- databases ---- */

/* persist is one of the MSIDBOPEN modes (0 read-only, 1 transact, 2 direct, 3 create, 4 create direct,
 * +32 patch file); an output path in its place is not taken. */
static unsigned open_database(char *path, uintptr_t persist, MSIHANDLE *ph)
{
    static const guint modes[] = { LIBMSI_DB_FLAGS_READONLY, LIBMSI_DB_FLAGS_TRANSACT, 0,
                                   LIBMSI_DB_FLAGS_CREATE | LIBMSI_DB_FLAGS_TRANSACT, LIBMSI_DB_FLAGS_CREATE };
    GError *e = NULL;
    guint mode = (guint32) persist & ~32u;
    LibmsiDatabase *db = !ph || !path || mode > 4 ? NULL
        : libmsi_database_new(path, modes[mode] | ((guint32) persist & 32 ? LIBMSI_DB_FLAGS_PATCH : 0), NULL, &e);
    g_free(path);
    if (!ph || mode > 4) return E_INVALID_PARAMETER;
    if (!db) return fail(e, E_OPEN_FAILED, NULL);
    *ph = add(H_DB, db);
    return OK;
}

WA(unsigned, MsiOpenDatabase, (const void *path, uintptr_t persist, MSIHANDLE *ph),
   return open_database(utf8(path, wide), persist, ph);)

int MsiGetDatabaseState(MSIHANDLE hdb)
{
    Handle *d = get(hdb, H_DB);
    return !d ? -1 : libmsi_database_is_readonly(d->obj) ? 0 : 1;
}

unsigned MsiDatabaseCommit(MSIHANDLE hdb)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    if (!d) return E_INVALID_HANDLE;
    return libmsi_database_commit(d->obj, &e) ? OK : fail(e, E_FUNCTION_FAILED, NULL);
}

static int is_persistent(MSIHANDLE hdb, char *table)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    int r = !d || !table ? 3 : libmsi_database_is_table_persistent(d->obj, table, &e) ? 1 : 0;
    if (e) r = e->domain == LIBMSI_RESULT_ERROR && e->code == LIBMSI_RESULT_INVALID_TABLE ? 2 : 3;
    g_clear_error(&e);
    g_free(table);
    return r;
}

WA(int, MsiDatabaseIsTablePersistent, (MSIHANDLE hdb, const void *table),
   return is_persistent(hdb, utf8(table, wide));)

static unsigned primary_keys(MSIHANDLE hdb, char *table, MSIHANDLE *ph)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    LibmsiRecord *rec = d && table && ph ? libmsi_database_get_primary_keys(d->obj, table, &e) : NULL;
    g_free(table);
    if (!d) return E_INVALID_HANDLE;
    if (!ph) return E_INVALID_PARAMETER;
    if (!rec) return fail(e, E_FUNCTION_FAILED, NULL);
    *ph = add_record(rec);
    return OK;
}

WA(unsigned, MsiDatabaseGetPrimaryKeys, (MSIHANDLE hdb, const void *table, MSIHANDLE *ph),
   return primary_keys(hdb, utf8(table, wide), ph);)

static unsigned apply_transform(MSIHANDLE hdb, char *file)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    gboolean ok = d && file && libmsi_database_apply_transform(d->obj, file, &e);
    g_free(file);
    return !d ? E_INVALID_HANDLE : ok ? OK : fail(e, 1624, NULL);
}

/* The error conditions to suppress are not taken: libmsi applies a transform as it is. */
WA(unsigned, MsiDatabaseApplyTransform, (MSIHANDLE hdb, const void *file, int conditions),
   return apply_transform(hdb, utf8(file, wide));)

/* ---- views ---- */

/* The table of "SELECT ... FROM t [WHERE ...]"; NULL for other statements and joins. */
static char *select_table(const char *sql)
{
    const char *p = sql;
    while (g_ascii_isspace(*p)) p++;
    if (g_ascii_strncasecmp(p, "SELECT", 6)) return NULL;
    for (char quote = 0; *p; p++) {
        if (quote) { if (*p == quote) quote = 0; continue; }
        if (*p == '`' || *p == '\'') { quote = *p; continue; }
        if (!g_ascii_strncasecmp(p, "FROM", 4) && g_ascii_isspace(p[-1]) && (g_ascii_isspace(p[4]) || p[4] == '`'))
            break;
    }
    if (!*p) return NULL;
    for (p += 4; g_ascii_isspace(*p); p++) {}
    gboolean quoted = *p == '`';
    const char *start = quoted ? p + 1 : p, *end = start;
    while (*end && (quoted ? *end != '`' : g_ascii_isalnum(*end) || *end == '_' || *end == '.')) end++;
    for (p = quoted && *end ? end + 1 : end; g_ascii_isspace(*p); p++) {}
    return end == start || *p == ',' ? NULL : g_strndup(start, end - start);
}

static unsigned open_view(MSIHANDLE hdb, char *sql, MSIHANDLE *ph)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    LibmsiQuery *q = d && sql && ph ? libmsi_query_new(d->obj, sql, &e) : NULL;
    unsigned r = !d ? E_INVALID_HANDLE : !sql || !ph ? E_INVALID_PARAMETER : !q ? fail(e, 1615, sql) : OK;
    if (q) {
        *ph = add(H_VIEW, q);
        Handle *v = get(*ph, H_VIEW);
        v->db = g_object_ref(d->obj);
        v->table = select_table(sql);
    }
    g_free(sql);
    return r;
}

WA(unsigned, MsiDatabaseOpenView, (MSIHANDLE hdb, const void *sql, MSIHANDLE *ph),
   return open_view(hdb, utf8(sql, wide), ph);)

static char **column_info(LibmsiQuery *q, LibmsiColInfo info, guint *n)
{
    LibmsiRecord *rec = libmsi_query_get_column_info(q, info, NULL);
    if (!rec) return NULL;
    *n = libmsi_record_get_field_count(rec);
    char **list = g_new0(char *, *n + 1);
    for (guint i = 0; i < *n; i++) list[i] = libmsi_record_get_string(rec, i + 1);
    g_object_unref(rec);
    return list;
}

/* Loads the view's columns and, for a single-table SELECT, where its primary keys stand. */
static gboolean view_columns(Handle *v)
{
    if (v->names) return TRUE;
    v->names = column_info(v->obj, LIBMSI_COL_INFO_NAMES, &v->ncols);
    v->types = column_info(v->obj, LIBMSI_COL_INFO_TYPES, &v->ncols);
    if (!v->names || !v->types) return FALSE;
    LibmsiRecord *pk = v->table ? libmsi_database_get_primary_keys(v->db, v->table, NULL) : NULL;
    v->nkeys = pk ? libmsi_record_get_field_count(pk) : 0;
    v->keys = g_new0(guint, v->nkeys + 1);
    for (guint k = 0; k < v->nkeys; k++) {
        char *key = libmsi_record_get_string(pk, k + 1);
        for (v->keys[k] = 0; v->keys[k] < v->ncols && strcmp(v->names[v->keys[k]], key); v->keys[k]++) {}
        if (v->keys[k] == v->ncols) v->nkeys = 0;  /* a key outside the view: no Modify */
        g_free(key);
    }
    if (pk) g_object_unref(pk);
    return TRUE;
}

static char type_kind(const char *type)
{
    char c = g_ascii_tolower(type[0]);
    return c == 'i' || c == 'j' ? 'i' : c == 'v' ? 'v' : 's';
}

unsigned MsiViewExecute(MSIHANDLE hv, MSIHANDLE hrec)
{
    GError *e = NULL;
    Handle *v = get(hv, H_VIEW), *r = get(hrec, H_REC);
    if (!v || (hrec && !r)) return E_INVALID_HANDLE;
    return libmsi_query_execute(v->obj, r ? r->obj : NULL, &e) ? OK : fail(e, E_FUNCTION_FAILED, NULL);
}

/* Copies field sf of src into field df of dst as a column of the given type would hold it. */
static void copy_field(LibmsiRecord *dst, guint df, LibmsiRecord *src, guint sf, char kind)
{
    if (libmsi_record_is_null(src, sf)) return;
    if (kind == 'i') libmsi_record_set_int(dst, df, libmsi_record_get_int(src, sf));
    else if (kind == 's') {
        char *s = libmsi_record_get_string(src, sf);
        libmsi_record_set_string(dst, df, s);
        g_free(s);
    } else {
        GInputStream *in = libmsi_record_get_stream(src, sf);
        if (!in) return;
        g_seekable_seek(G_SEEKABLE(in), 0, G_SEEK_END, NULL, NULL);
        goffset size = g_seekable_tell(G_SEEKABLE(in));
        g_seekable_seek(G_SEEKABLE(in), 0, G_SEEK_SET, NULL, NULL);
        libmsi_record_set_stream(dst, df, in, size, NULL, NULL);
        g_object_unref(in);
    }
}

unsigned MsiViewFetch(MSIHANDLE hv, MSIHANDLE *ph)
{
    GError *e = NULL;
    Handle *v = get(hv, H_VIEW);
    if (!v) return E_INVALID_HANDLE;
    if (!ph) return E_INVALID_PARAMETER;
    *ph = 0;
    LibmsiRecord *rec = libmsi_query_fetch(v->obj, &e);
    if (!rec) return e ? fail(e, E_FUNCTION_FAILED, NULL) : E_NO_MORE_ITEMS;
    *ph = add_record(rec);
    Handle *r = get(*ph, H_REC);
    if (view_columns(v)) {
        for (guint i = 0; i < v->ncols; i++) set_kind(r, i + 1, libmsi_record_is_null(rec, i + 1) ? 0 : type_kind(v->types[i]));
        r->origin = libmsi_record_new(v->nkeys);
        r->view = hv;
        for (guint k = 0; k < v->nkeys; k++) copy_field(r->origin, k + 1, rec, v->keys[k] + 1, type_kind(v->types[v->keys[k]]));
    }
    return OK;
}

unsigned MsiViewClose(MSIHANDLE hv)
{
    GError *e = NULL;
    Handle *v = get(hv, H_VIEW);
    if (!v) return E_INVALID_HANDLE;
    return libmsi_query_close(v->obj, &e) ? OK : fail(e, E_FUNCTION_FAILED, NULL);
}

unsigned MsiViewGetColumnInfo(MSIHANDLE hv, int info, MSIHANDLE *ph)
{
    GError *e = NULL;
    Handle *v = get(hv, H_VIEW);
    if (!v) return E_INVALID_HANDLE;
    if (!ph || (info != 0 && info != 1)) return E_INVALID_PARAMETER;
    LibmsiRecord *rec = libmsi_query_get_column_info(v->obj, info, &e);
    if (!rec) return fail(e, E_FUNCTION_FAILED, NULL);
    *ph = add_record(rec);
    return OK;
}

/* The column name of the last validation error and its MSIDBERROR (libmsi counts from 0 = INVALIDARG - 3). */
static int view_error(MSIHANDLE hv, void *buf, unsigned *pcch, int wide)
{
    GError *e = NULL;
    char *column = NULL;
    Handle *v = get(hv, H_VIEW);
    if (!v || !pcch) return -3;
    libmsi_query_get_error(v->obj, &column, &e);
    int r = e && e->domain == LIBMSI_DB_ERROR ? e->code - 3 : 0;
    if (put_string(column, buf, pcch, wide) == E_MORE_DATA) r = -2;
    g_clear_error(&e);
    g_free(column);
    return r < -3 ? 0 : r;
}

WA(int, MsiViewGetError, (MSIHANDLE hv, void *buf, unsigned *pcch), return view_error(hv, buf, pcch, wide);)

/* Runs one parameterised statement of MsiViewModify. */
static unsigned run(LibmsiDatabase *db, GString *sql, LibmsiRecord *params, gboolean *found)
{
    GError *e = NULL;
    LibmsiQuery *q = libmsi_query_new(db, sql->str, &e);
    if (q && libmsi_query_execute(q, params, &e) && found) {
        LibmsiRecord *row = libmsi_query_fetch(q, &e);
        *found = row != NULL;
        if (row) g_object_unref(row);
    }
    unsigned r = e ? fail(e, E_FUNCTION_FAILED, sql->str) : OK;
    if (q) g_object_unref(q);
    g_string_free(sql, TRUE);
    g_object_unref(params);
    return r;
}

/* " WHERE `k1`=? AND ..." with the key values of keys (a record of the keys alone) or of the row. */
static LibmsiRecord *where_keys(Handle *v, GString *sql, LibmsiRecord *row, LibmsiRecord *keys, guint first)
{
    LibmsiRecord *params = libmsi_record_new(first + v->nkeys);
    for (guint k = 0; k < v->nkeys; k++) {
        guint c = v->keys[k];
        g_string_append_printf(sql, "%s`%s`=?", k ? " AND " : " WHERE ", v->names[c]);
        copy_field(params, first + k + 1, keys ? keys : row, keys ? k + 1 : c + 1, type_kind(v->types[c]));
    }
    return params;
}

static gboolean is_key(Handle *v, guint column)
{
    for (guint k = 0; k < v->nkeys; k++) if (v->keys[k] == column) return TRUE;
    return FALSE;
}

static unsigned insert(Handle *v, LibmsiRecord *row, gboolean temporary)
{
    GString *sql = g_string_new(NULL);
    LibmsiRecord *params = libmsi_record_new(v->ncols);
    g_string_printf(sql, "INSERT INTO `%s` (", v->table);
    for (guint c = 0; c < v->ncols; c++) {
        g_string_append_printf(sql, "%s`%s`", c ? ", " : "", v->names[c]);
        copy_field(params, c + 1, row, c + 1, type_kind(v->types[c]));
    }
    g_string_append(sql, ") VALUES (");
    for (guint c = 0; c < v->ncols; c++) g_string_append(sql, c ? ", ?" : "?");
    g_string_append(sql, temporary ? ") TEMPORARY" : ")");
    return run(v->db, sql, params, NULL);
}

static unsigned modify(Handle *v, MSIHANDLE hv, int mode, Handle *r)
{
    LibmsiRecord *row = r->obj, *keys = mode == M_ASSIGN || r->view != hv ? NULL : r->origin, *params;
    GString *sql;
    gboolean found = FALSE, keys_kept = TRUE;
    unsigned err;
    if (mode == M_ASSIGN || mode == M_UPDATE || mode == M_REPLACE) {
        g_string_printf(sql = g_string_new(NULL), "SELECT * FROM `%s`", v->table);
        if ((err = run(v->db, sql, where_keys(v, sql, row, keys, 0), &found))) return err;
        for (guint k = 0; keys && k < v->nkeys; k++) {
            char *a = libmsi_record_get_string(keys, k + 1), *b = libmsi_record_get_string(row, v->keys[k] + 1);
            keys_kept &= !g_strcmp0(a, b);
            g_free(a);
            g_free(b);
        }
        if (!found && mode != M_ASSIGN) return set_error(E_FUNCTION_FAILED, "MsiViewModify: no such row", NULL);
        if (found && mode == M_UPDATE && !keys_kept) return set_error(E_FUNCTION_FAILED, "MsiViewModify: keys changed", NULL);
        if (found && !keys_kept) {  /* replace under new keys: the new row first, then the old one goes */
            if ((err = insert(v, row, FALSE))) return err;
            g_string_printf(sql = g_string_new(NULL), "DELETE FROM `%s`", v->table);
            return run(v->db, sql, where_keys(v, sql, row, keys, 0), NULL);
        }
        if (found) {
            guint n = 0;
            g_string_printf(sql = g_string_new(NULL), "UPDATE `%s` SET ", v->table);
            for (guint c = 0; c < v->ncols; c++)
                if (!is_key(v, c)) g_string_append_printf(sql, "%s`%s`=?", n++ ? ", " : "", v->names[c]);
            if (!n) { g_string_free(sql, TRUE); return OK; }
            params = where_keys(v, sql, row, NULL, n);
            for (guint c = 0, i = 0; c < v->ncols; c++)
                if (!is_key(v, c)) copy_field(params, ++i, row, c + 1, type_kind(v->types[c]));
            return run(v->db, sql, params, NULL);
        }
        mode = M_INSERT;
    }
    if (mode == M_DELETE) {
        g_string_printf(sql = g_string_new(NULL), "DELETE FROM `%s`", v->table);
        return run(v->db, sql, where_keys(v, sql, row, keys, 0), NULL);
    }
    if (mode != M_INSERT && mode != M_INSERT_TEMPORARY)
        return set_error(E_FUNCTION_FAILED, "MsiViewModify: mode not supported by the stand-in", NULL);
    return insert(v, row, mode == M_INSERT_TEMPORARY);
}

/* Insert, update, assign, replace and delete as SQL on the view's table, found by its primary keys. */
unsigned MsiViewModify(MSIHANDLE hv, int mode, MSIHANDLE hrec)
{
    Handle *v = get(hv, H_VIEW), *r = get(hrec, H_REC);
    if (!v || !r) return E_INVALID_HANDLE;
    if (!view_columns(v) || !v->table || !v->nkeys)
        return set_error(E_FUNCTION_FAILED, "MsiViewModify: the view is no SELECT of one table with its keys", NULL);
    return modify(v, hv, mode, r);
}

/* ---- records ---- */

MSIHANDLE MsiCreateRecord(unsigned count)
{
    return count > 65535 ? 0 : add_record(libmsi_record_new(count));
}

unsigned MsiRecordGetFieldCount(MSIHANDLE hrec)
{
    Handle *r = get(hrec, H_REC);
    return r ? libmsi_record_get_field_count(r->obj) : (unsigned) -1;
}

int MsiRecordIsNull(MSIHANDLE hrec, unsigned field)
{
    Handle *r = get(hrec, H_REC);
    return !r || libmsi_record_is_null(r->obj, field);
}

int MsiRecordGetInteger(MSIHANDLE hrec, unsigned field)
{
    Handle *r = get(hrec, H_REC);
    return !r || libmsi_record_is_null(r->obj, field) || (field < r->kinds->len && r->kinds->str[field] == 'v')
        ? NULL_INT : libmsi_record_get_int(r->obj, field);
}

unsigned MsiRecordSetInteger(MSIHANDLE hrec, unsigned field, int value)
{
    Handle *r = get(hrec, H_REC);
    if (!r) return E_INVALID_HANDLE;
    if (field > libmsi_record_get_field_count(r->obj)) return E_INVALID_PARAMETER;
    if (value == NULL_INT) libmsi_record_set_string(r->obj, field, NULL);
    else libmsi_record_set_int(r->obj, field, value);
    set_kind(r, field, value == NULL_INT ? 0 : 'i');
    return OK;
}

static unsigned set_string(MSIHANDLE hrec, unsigned field, char *value)
{
    Handle *r = get(hrec, H_REC);
    unsigned err = !r ? E_INVALID_HANDLE : field > libmsi_record_get_field_count(r->obj) ? E_INVALID_PARAMETER : OK;
    if (!err) {
        libmsi_record_set_string(r->obj, field, value && *value ? value : NULL);
        set_kind(r, field, value && *value ? 's' : 0);
    }
    g_free(value);
    return err;
}

WA(unsigned, MsiRecordSetString, (MSIHANDLE hrec, unsigned field, const void *value),
   return set_string(hrec, field, utf8(value, wide));)

static unsigned get_string(MSIHANDLE hrec, unsigned field, void *buf, unsigned *pcch, int wide)
{
    Handle *r = get(hrec, H_REC);
    if (!r) return E_INVALID_HANDLE;
    if (field < r->kinds->len && r->kinds->str[field] == 'v') return E_INVALID_DATATYPE;
    char *s = libmsi_record_is_null(r->obj, field) ? NULL : libmsi_record_get_string(r->obj, field);
    unsigned err = put_string(s, buf, pcch, wide);
    g_free(s);
    return err;
}

WA(unsigned, MsiRecordGetString, (MSIHANDLE hrec, unsigned field, void *buf, unsigned *pcch),
   return get_string(hrec, field, buf, pcch, wide);)

/* Characters of a string, 4 for an integer, bytes of a stream, 0 for null. */
unsigned MsiRecordDataSize(MSIHANDLE hrec, unsigned field)
{
    Handle *r = get(hrec, H_REC);
    if (!r || libmsi_record_is_null(r->obj, field)) return 0;
    char kind = field < r->kinds->len ? r->kinds->str[field] : 's';
    if (kind == 'i') return sizeof(int);
    if (kind == 'v') {
        GInputStream *in = libmsi_record_get_stream(r->obj, field);
        if (!in) return 0;
        g_seekable_seek(G_SEEKABLE(in), 0, G_SEEK_END, NULL, NULL);
        unsigned size = g_seekable_tell(G_SEEKABLE(in));
        g_object_unref(in);
        return size;
    }
    char *s = libmsi_record_get_string(r->obj, field);
    unsigned n = s ? g_utf8_strlen(s, -1) : 0;
    g_free(s);
    return n;
}

/* A NULL path only rewinds the stream, which every read of a libmsi stream does already. */
static unsigned set_stream(MSIHANDLE hrec, unsigned field, char *path)
{
    Handle *r = get(hrec, H_REC);
    unsigned err = !r ? E_INVALID_HANDLE : field == 0 || field > libmsi_record_get_field_count(r->obj) ? E_INVALID_PARAMETER
        : !path ? (field < r->kinds->len && r->kinds->str[field] == 'v' ? OK : E_INVALID_PARAMETER)
        : libmsi_record_load_stream(r->obj, field, path) ? OK : E_BAD_PATHNAME;
    if (path && !err) set_kind(r, field, 'v');
    g_free(path);
    return err;
}

WA(unsigned, MsiRecordSetStream, (MSIHANDLE hrec, unsigned field, const void *path),
   return set_stream(hrec, field, utf8(path, wide));)

/* ---- handles and errors ---- */

unsigned MsiCloseHandle(MSIHANDLE id)
{
    if (!id) return OK;
    g_mutex_lock(&lock);
    Handle *h = handles ? g_hash_table_lookup(handles, GUINT_TO_POINTER((guint) id)) : NULL;
    if (h) g_hash_table_remove(handles, GUINT_TO_POINTER((guint) id));
    g_mutex_unlock(&lock);
    if (!h) return E_INVALID_HANDLE;
    g_object_unref(h->obj);
    if (h->db) g_object_unref(h->db);
    if (h->origin) g_object_unref(h->origin);
    if (h->kinds) g_string_free(h->kinds, TRUE);
    g_strfreev(h->names);
    g_strfreev(h->types);
    g_free(h->keys);
    g_free(h->table);
    g_free(h);
    return OK;
}

/* The thread's last error as a record (1: Win32 code, 2: message, 3: SQL), then forgotten; 0 if none. */
MSIHANDLE MsiGetLastErrorRecord(void)
{
    LibmsiRecord *rec = last_error;
    last_error = NULL;
    if (!rec) return 0;
    MSIHANDLE id = add_record(rec);
    set_kind(get(id, H_REC), 1, 'i');
    return id;
}

/* Field 0 as a template with [n] replaced by field n (there are no properties without an install
 * handle); with no template, "1: {1} 2: {2} ..." as msi.dll writes it. */
static unsigned format_record(MSIHANDLE hinstall, MSIHANDLE hrec, void *buf, unsigned *pcch, int wide)
{
    Handle *r = get(hrec, H_REC);
    if (hinstall || !r) return E_INVALID_HANDLE;
    GString *out = g_string_new(NULL);
    guint count = libmsi_record_get_field_count(r->obj);
    char *template = libmsi_record_is_null(r->obj, 0) ? NULL : libmsi_record_get_string(r->obj, 0);
    for (guint i = 1; !template && i <= count; i++) {
        char *s = libmsi_record_is_null(r->obj, i) ? NULL : libmsi_record_get_string(r->obj, i);
        g_string_append_printf(out, "%u: %s ", i, s ? s : "");
        g_free(s);
    }
    for (const char *p = template; p && *p; p++) {
        const char *close = *p == '[' ? strchr(p, ']') : NULL;
        if (!close) { g_string_append_c(out, *p); continue; }
        char *name = g_strndup(p + 1, close - p - 1), *digits = name;
        while (g_ascii_isdigit(*digits)) digits++;
        guint n = *name && !*digits ? atoi(name) : 0;
        char *s = n && n <= count && !libmsi_record_is_null(r->obj, n) ? libmsi_record_get_string(r->obj, n) : NULL;
        if (name[0] == '\\' && name[1]) g_string_append_c(out, name[1]);
        else if (s) g_string_append(out, s);
        g_free(s);
        g_free(name);
        p = close;
    }
    unsigned err = put_string(out->str, buf, pcch, wide);
    g_string_free(out, TRUE);
    g_free(template);
    return err;
}

WA(unsigned, MsiFormatRecord, (MSIHANDLE hinstall, MSIHANDLE hrec, void *buf, unsigned *pcch),
   return format_record(hinstall, hrec, buf, pcch, wide);)

/* The file's MD5 digest, as msi.dll keeps it in the MsiFileHash table. */
static unsigned file_hash(char *path, unsigned options, MSIFILEHASHINFO *hash)
{
    gchar *data = NULL;
    gsize size = 0;
    unsigned err = !path || options || !hash || hash->size != sizeof *hash ? E_INVALID_PARAMETER
        : !g_file_get_contents(path, &data, &size, NULL) ? 2 : OK;
    if (!err) {
        guint8 digest[16];
        gsize n = sizeof digest;
        GChecksum *md5 = g_checksum_new(G_CHECKSUM_MD5);
        g_checksum_update(md5, (guchar *) data, size);
        g_checksum_get_digest(md5, digest, &n);
        g_checksum_free(md5);
        for (int i = 0; i < 4; i++)
            hash->data[i] = digest[4 * i] | digest[4 * i + 1] << 8 | digest[4 * i + 2] << 16 | (unsigned) digest[4 * i + 3] << 24;
    }
    g_free(data);
    g_free(path);
    return err;
}

WA(unsigned, MsiGetFileHash, (const void *path, unsigned options, MSIFILEHASHINFO *hash),
   return file_hash(utf8(path, wide), options, hash);)

/* ---- summary information ---- */

static unsigned summary_info(MSIHANDLE hdb, char *path, unsigned updates, MSIHANDLE *ph)
{
    GError *e = NULL;
    Handle *d = get(hdb, H_DB);
    LibmsiDatabase *own = !d && path ? libmsi_database_new(path, updates ? LIBMSI_DB_FLAGS_TRANSACT : LIBMSI_DB_FLAGS_READONLY, NULL, &e) : NULL;
    g_free(path);
    if (!ph) return E_INVALID_PARAMETER;
    if (!d && !own) return hdb ? E_INVALID_HANDLE : fail(e, E_OPEN_FAILED, NULL);
    LibmsiSummaryInfo *si = libmsi_summary_info_new(d ? d->obj : own, updates, &e);
    if (!si) {
        if (own) g_object_unref(own);
        return fail(e, E_FUNCTION_FAILED, NULL);
    }
    *ph = add(H_SUMINFO, si);
    get(*ph, H_SUMINFO)->db = own;
    return OK;
}

WA(unsigned, MsiGetSummaryInformation, (MSIHANDLE hdb, const void *path, unsigned updates, MSIHANDLE *ph),
   return summary_info(hdb, utf8(path, wide), updates, ph);)

static unsigned get_property(MSIHANDLE hsi, unsigned prop, unsigned *type, int *value, void *filetime,
                             void *buf, unsigned *pcch, int wide)
{
    GError *e = NULL;
    Handle *s = get(hsi, H_SUMINFO);
    if (!s) return E_INVALID_HANDLE;
    LibmsiPropertyType t = libmsi_summary_info_get_property_type(s->obj, prop, &e);
    if (e) return fail(e, 1608, NULL);
    unsigned vt = t == LIBMSI_PROPERTY_TYPE_INT ? (prop == LIBMSI_PROPERTY_CODEPAGE ? VT_I2 : VT_I4)
        : t == LIBMSI_PROPERTY_TYPE_STRING ? VT_LPSTR : t == LIBMSI_PROPERTY_TYPE_FILETIME ? VT_FILETIME : VT_EMPTY;
    if (type) *type = vt;
    if (vt == VT_I2 || vt == VT_I4) { if (value) *value = libmsi_summary_info_get_int(s->obj, prop, NULL); }
    else if (vt == VT_FILETIME && filetime) {
        guint64 ft = libmsi_summary_info_get_filetime(s->obj, prop, NULL);
        memcpy(filetime, &ft, sizeof ft);  /* FILETIME: low, high 32 bits; only 4-byte aligned */
    }
    else if (vt == VT_LPSTR) return put_string(libmsi_summary_info_get_string(s->obj, prop, NULL), buf, pcch, wide);
    return OK;
}

WA(unsigned, MsiSummaryInfoGetProperty, (MSIHANDLE hsi, unsigned prop, unsigned *type, int *value, void *filetime, void *buf, unsigned *pcch),
   return get_property(hsi, prop, type, value, filetime, buf, pcch, wide);)

static guint64 read_filetime(const void *filetime)
{
    guint64 ft;
    memcpy(&ft, filetime, sizeof ft);
    return ft;
}

static unsigned set_property(MSIHANDLE hsi, unsigned prop, unsigned vt, int value, const void *filetime, char *text)
{
    GError *e = NULL;
    Handle *s = get(hsi, H_SUMINFO);
    gboolean ok = FALSE;
    unsigned err = !s ? E_INVALID_HANDLE : (vt == VT_LPSTR && !text) || (vt == VT_FILETIME && !filetime) ? E_INVALID_PARAMETER
        : vt != VT_I2 && vt != VT_I4 && vt != VT_LPSTR && vt != VT_FILETIME ? E_DATATYPE_MISMATCH : OK;
    if (!err) {
        ok = vt == VT_LPSTR ? libmsi_summary_info_set_string(s->obj, prop, text, &e)
            : vt == VT_FILETIME ? libmsi_summary_info_set_filetime(s->obj, prop, read_filetime(filetime), &e)
            : libmsi_summary_info_set_int(s->obj, prop, value, &e);
        if (!ok) err = fail(e, E_DATATYPE_MISMATCH, NULL);
    }
    g_free(text);
    return err;
}

WA(unsigned, MsiSummaryInfoSetProperty, (MSIHANDLE hsi, unsigned prop, unsigned vt, int value, const void *filetime, const void *text),
   return set_property(hsi, prop, vt, value, filetime, utf8(text, wide));)

/* Writes the properties into the database; one opened here by path is committed as well. */
unsigned MsiSummaryInfoPersist(MSIHANDLE hsi)
{
    GError *e = NULL;
    Handle *s = get(hsi, H_SUMINFO);
    if (!s) return E_INVALID_HANDLE;
    if (!libmsi_summary_info_persist(s->obj, &e) || (s->db && !libmsi_database_commit(s->db, &e)))
        return fail(e, E_FUNCTION_FAILED, NULL);
    return OK;
}
