/*
 * Stand-in for Windows Installer's msi.dll on Linux (Mono): a small library over Debian's libmsi0
 * (the Wine-derived MSI database library of msitools). It exports the Msi* functions that MSILayer's
 * MSIAPI (CharSet.Unicode: ...W names, UTF-16) and Tordadex.Sft.Utils' copy (ANSI: ...A names, UTF-8 under Mono)
 * declare, with plain names where no string is passed, over a table of MSIHANDLE numbers.
 * What libmsi lacks is done here on top of it: MsiViewModify (insert, update, assign, replace, delete
 * as parameterised SQL on the view's table and primary keys), MsiGetLastErrorRecord, MsiFormatRecord, MsiRecordDataSize,
 * MsiGetFileHash (MD5), transforms (see the block at the end). It has no installer engine: no packages,
 * products, components or shortcuts. msi.targets builds it and maps msi.dll to it with a Mono <dllmap>.
 */
#include <libmsi.h>
#include <gsf/gsf-utils.h>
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

/* libgsf and libmsi register their GObject types on first use, without a lock: two threads opening
 * their first packages at once can register a type twice and crash. Register them when the library loads. */
__attribute__((constructor)) static void register_types(void)
{
    gsf_init();
    g_type_ensure(libmsi_database_get_type());
    g_type_ensure(libmsi_query_get_type());
    g_type_ensure(libmsi_record_get_type());
    g_type_ensure(libmsi_summary_info_get_type());
}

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
    /* For a table the database lacks, libmsi reports an error and hands back no usable record. */
    if (e) rec = NULL;
    g_free(table);
    if (!d) return E_INVALID_HANDLE;
    if (!ph) return E_INVALID_PARAMETER;
    if (!rec) return fail(e, E_FUNCTION_FAILED, NULL);
    *ph = add_record(rec);
    return OK;
}

WA(unsigned, MsiDatabaseGetPrimaryKeys, (MSIHANDLE hdb, const void *table, MSIHANDLE *ph),
   return primary_keys(hdb, utf8(table, wide), ph);)

static unsigned apply_transform_file(LibmsiDatabase *db, const char *path);  /* with the transforms, below */

static unsigned apply_transform(MSIHANDLE hdb, char *file)
{
    Handle *d = get(hdb, H_DB);
    unsigned err = !d ? E_INVALID_HANDLE : !file ? E_INVALID_PARAMETER : apply_transform_file(d->obj, file);
    g_free(file);
    return err;
}

/* The error conditions to suppress are not taken: the transform is applied as it is. */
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

/* ==== Added for the MSI editor's model (Tordadex.MsiEditor): MsiRecordReadStream and transform generation ====
 * A transform is a compound file of streams. _StringPool/_StringData hold its own strings; each
 * changed table has a stream of rows: a 16-bit mask, then the columns the row carries: all of them
 * for a new row (mask (columns << 8) | 1), only the keys for a deleted row (mask 0), the keys and
 * the columns of the mask's bits for a changed one. Strings are ids into the string pool, integers
 * are offset (2 bytes: +0x8000, 4 bytes: ^0x80000000; 0 is null), and each stream cell is a stream
 * "Table.key..." beside the tables. New tables come as rows of _Tables and _Columns, dropped ones
 * as deleted _Tables rows. Stream names are packed as Windows Installer packs them; libmsi reads
 * such a file with libmsi_database_apply_transform. */
#include <gsf/gsf-infile.h>
#include <gsf/gsf-infile-msole.h>
#include <gsf/gsf-input-stdio.h>
#include <gsf/gsf-outfile-msole.h>
#include <gsf/gsf-output-stdio.h>

enum { T_STRING = 0x0800, T_NULLABLE = 0x1000, T_KEY = 0x2000, E_NO_DATA = 232 };
#define IS_BINARY(t) (((t) & ~T_NULLABLE) == 0x900)

static GHashTable *stream_offsets;  /* (record handle << 16 | field) -> bytes MsiRecordReadStream gave */

/* Reads the next bytes of a stream field; with no buffer, *pcb gets the bytes left. */
unsigned MsiRecordReadStream(MSIHANDLE hrec, unsigned field, char *buf, unsigned *pcb)
{
    Handle *r = get(hrec, H_REC);
    if (!r) return E_INVALID_HANDLE;
    if (!pcb) return E_INVALID_PARAMETER;
    if (libmsi_record_is_null(r->obj, field)) { *pcb = 0; return OK; }
    if (field >= r->kinds->len || r->kinds->str[field] != 'v') return E_INVALID_DATATYPE;
    GInputStream *in = libmsi_record_get_stream(r->obj, field);
    if (!in) return E_FUNCTION_FAILED;
    gpointer key = GSIZE_TO_POINTER((gsize) hrec << 16 | field);
    g_mutex_lock(&lock);
    if (!stream_offsets) stream_offsets = g_hash_table_new(NULL, NULL);
    gsize offset = GPOINTER_TO_SIZE(g_hash_table_lookup(stream_offsets, key)), n = 0;
    g_mutex_unlock(&lock);
    g_seekable_seek(G_SEEKABLE(in), 0, G_SEEK_END, NULL, NULL);
    gsize size = g_seekable_tell(G_SEEKABLE(in));
    if (buf) {
        g_seekable_seek(G_SEEKABLE(in), offset, G_SEEK_SET, NULL, NULL);
        g_input_stream_read_all(in, buf, *pcb, &n, NULL, NULL);
        g_mutex_lock(&lock);
        if (n) g_hash_table_insert(stream_offsets, key, GSIZE_TO_POINTER(offset + n));
        else g_hash_table_remove(stream_offsets, key);
        g_mutex_unlock(&lock);
    }
    *pcb = buf ? n : size - offset;
    g_object_unref(in);
    return OK;
}

typedef struct { char *name; int type; } Column;
typedef struct {
    GPtrArray *strings; GHashTable *ids;  /* the string pool: id n is strings[n - 1] */
    GPtrArray *names, *data;              /* the streams to write: packed name, GBytes */
} Transform;

static int mime(int c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : c >= 'a' && c <= 'z' ? c - 'a' + 36
        : c == '.' ? 62 : c == '_' ? 63 : -1;
}

/* Two characters of [0-9A-Za-z._] go into one of 0x3800 + a + b * 64, a lone one into 0x4800 + a;
 * a table's stream starts with 0x4840. */
static char *stream_name(const char *name, gboolean table)
{
    GString *out = g_string_new(NULL);
    if (table) g_string_append_unichar(out, 0x4840);
    for (const char *p = name; *p; p++) {
        int a = mime((unsigned char) p[0]), b = a < 0 ? -1 : mime((unsigned char) p[1]);
        if (a < 0) g_string_append_c(out, *p);
        else if (b < 0) g_string_append_unichar(out, 0x4800 + a);
        else { g_string_append_unichar(out, 0x3800 + a + b * 64); p++; }
    }
    return g_string_free(out, FALSE);
}

static void put(GByteArray *b, guint32 v, int n)
{
    for (int i = 0; i < n; i++) { guint8 x = v >> 8 * i; g_byte_array_append(b, &x, 1); }
}

static guint pool_id(Transform *t, const char *s)
{
    if (!s || !*s) return 0;
    gpointer id = g_hash_table_lookup(t->ids, s);
    if (!id) {
        g_ptr_array_add(t->strings, g_strdup(s));
        id = GUINT_TO_POINTER(t->strings->len);
        g_hash_table_insert(t->ids, g_ptr_array_index(t->strings, t->strings->len - 1), id);
    }
    return GPOINTER_TO_UINT(id);
}

static void add_stream(Transform *t, char *packed_name, GBytes *data)
{
    g_ptr_array_add(t->names, packed_name);
    g_ptr_array_add(t->data, data);
}

static GBytes *stream_bytes(LibmsiRecord *r, guint f)
{
    GByteArray *b = g_byte_array_new();
    GInputStream *in = libmsi_record_is_null(r, f) ? NULL : libmsi_record_get_stream(r, f);
    if (in) {
        guint8 buf[65536];
        gssize n;
        g_seekable_seek(G_SEEKABLE(in), 0, G_SEEK_SET, NULL, NULL);
        while ((n = g_input_stream_read(in, buf, sizeof buf, NULL, NULL)) > 0) g_byte_array_append(b, buf, n);
        g_object_unref(in);
    }
    return g_byte_array_free_to_bytes(b);
}

static char *field_text(LibmsiRecord *r, guint f, int type)
{
    return libmsi_record_is_null(r, f) ? g_strdup("") : type & T_STRING ? libmsi_record_get_string(r, f)
        : g_strdup_printf("%d", libmsi_record_get_int(r, f));
}

static gboolean same_field(LibmsiRecord *a, LibmsiRecord *b, guint f, int type)
{
    if (libmsi_record_is_null(a, f) || libmsi_record_is_null(b, f))
        return libmsi_record_is_null(a, f) == libmsi_record_is_null(b, f);
    char *x = NULL, *y = NULL;
    gboolean same;
    if (IS_BINARY(type)) {
        GBytes *p = stream_bytes(a, f), *q = stream_bytes(b, f);
        same = g_bytes_equal(p, q);
        g_bytes_unref(p);
        g_bytes_unref(q);
    } else same = !strcmp(x = field_text(a, f, type), y = field_text(b, f, type));
    g_free(x);
    g_free(y);
    return same;
}

/* Runs a SELECT and gives its records; NULL when the statement fails. */
static GPtrArray *select_all(LibmsiDatabase *db, const char *sql)
{
    LibmsiQuery *q = libmsi_query_new(db, sql, NULL);
    if (!q || !libmsi_query_execute(q, NULL, NULL)) { if (q) g_object_unref(q); return NULL; }
    GPtrArray *rows = g_ptr_array_new_with_free_func(g_object_unref);
    LibmsiRecord *r;
    while ((r = libmsi_query_fetch(q, NULL))) g_ptr_array_add(rows, r);
    g_object_unref(q);
    return rows;
}

static int by_number(gconstpointer a, gconstpointer b)
{
    return libmsi_record_get_int(*(LibmsiRecord **) a, 1) - libmsi_record_get_int(*(LibmsiRecord **) b, 1);
}

/* The columns of a table in their order, from _Columns. */
static GArray *columns_of(LibmsiDatabase *db, const char *table)
{
    GArray *cols = g_array_new(FALSE, TRUE, sizeof(Column));
    GPtrArray *rows = select_all(db, "SELECT `Number`, `Name`, `Type`, `Table` FROM `_Columns`");
    GPtrArray *mine = g_ptr_array_new();
    for (guint i = 0; rows && i < rows->len; i++) {
        char *t = libmsi_record_get_string(rows->pdata[i], 4);
        if (!g_strcmp0(t, table)) g_ptr_array_add(mine, rows->pdata[i]);
        g_free(t);
    }
    g_ptr_array_sort(mine, by_number);
    for (guint i = 0; i < mine->len; i++) {
        Column c = { libmsi_record_get_string(mine->pdata[i], 2), libmsi_record_get_int(mine->pdata[i], 3) };
        g_array_append_val(cols, c);
    }
    g_ptr_array_free(mine, TRUE);
    if (rows) g_ptr_array_free(rows, TRUE);
    return cols;
}

static void free_columns(GArray *cols)
{
    for (guint i = 0; i < cols->len; i++) g_free(g_array_index(cols, Column, i).name);
    g_array_free(cols, TRUE);
}

static gboolean same_columns(GArray *a, GArray *b)
{
    if (a->len != b->len) return FALSE;
    for (guint i = 0; i < a->len; i++)
        if (strcmp(g_array_index(a, Column, i).name, g_array_index(b, Column, i).name)
            || g_array_index(a, Column, i).type != g_array_index(b, Column, i).type) return FALSE;
    return TRUE;
}

/* The rows of a table by their key values (joined by tabs). */
static GHashTable *rows_of(LibmsiDatabase *db, const char *table, GArray *cols, GPtrArray **keep)
{
    char *sql = g_strdup_printf("SELECT * FROM `%s`", table);
    GHashTable *rows = g_hash_table_new_full(g_str_hash, g_str_equal, g_free, NULL);
    *keep = select_all(db, sql);
    for (guint i = 0; *keep && i < (*keep)->len; i++) {
        GString *key = g_string_new(NULL);
        for (guint c = 0; c < cols->len; c++) {
            if (!(g_array_index(cols, Column, c).type & T_KEY)) continue;
            char *s = field_text((*keep)->pdata[i], c + 1, g_array_index(cols, Column, c).type);
            g_string_append_printf(key, "%s\t", s);
            g_free(s);
        }
        g_hash_table_insert(rows, g_string_free(key, FALSE), (*keep)->pdata[i]);
    }
    g_free(sql);
    return rows;
}

/* One row of a table stream; a stream cell it carries becomes the stream "Table.key...". */
static void put_row(Transform *t, GByteArray *out, const char *table, LibmsiRecord *r, GArray *cols, guint mask)
{
    GString *name = g_string_new(table);
    put(out, mask, 2);
    for (guint i = 0; i < cols->len; i++) {
        int type = g_array_index(cols, Column, i).type;
        gboolean null = libmsi_record_is_null(r, i + 1);
        if (!(type & T_KEY) && !(mask & 1) && !(mask & 1u << i)) continue;
        if (type & T_KEY) {
            char *s = field_text(r, i + 1, type);
            g_string_append_printf(name, ".%s", s);
            g_free(s);
        }
        if (IS_BINARY(type)) {
            put(out, 0, 2);
            add_stream(t, stream_name(name->str, FALSE), stream_bytes(r, i + 1));
        } else if (type & T_STRING) {
            char *s = null ? NULL : libmsi_record_get_string(r, i + 1);
            put(out, pool_id(t, s), 2);
            g_free(s);
        } else if ((type & 0xff) <= 2) put(out, null ? 0 : (guint32) libmsi_record_get_int(r, i + 1) + 0x8000, 2);
        else put(out, null ? 0 : (guint32) libmsi_record_get_int(r, i + 1) ^ 0x80000000u, 4);
    }
    g_string_free(name, TRUE);
}

/* The rows of table that differ between db and ref into out; the number of rows written. */
static guint diff_table(Transform *t, GByteArray *out, LibmsiDatabase *db, LibmsiDatabase *ref, const char *table, GArray *cols)
{
    GPtrArray *keep_new, *keep_ref = NULL;
    GHashTable *rows = rows_of(db, table, cols, &keep_new), *old = ref ? rows_of(ref, table, cols, &keep_ref) : NULL;
    guint count = 0, full = cols->len << 8 | 1;
    GHashTableIter it;
    gpointer key, row;
    g_hash_table_iter_init(&it, rows);
    while (g_hash_table_iter_next(&it, &key, &row)) {
        LibmsiRecord *before = old ? g_hash_table_lookup(old, key) : NULL;
        guint mask = before ? 0 : full;
        for (guint i = 0; before && i < cols->len; i++)
            if (!(g_array_index(cols, Column, i).type & T_KEY) && !same_field(row, before, i + 1, g_array_index(cols, Column, i).type))
                mask |= 1u << i;
        if (mask) { put_row(t, out, table, row, cols, mask); count++; }
    }
    if (old) g_hash_table_iter_init(&it, old);
    while (old && g_hash_table_iter_next(&it, &key, &row))
        if (!g_hash_table_contains(rows, key)) { put_row(t, out, table, row, cols, 0); count++; }
    g_hash_table_destroy(rows);
    if (old) g_hash_table_destroy(old);
    if (keep_new) g_ptr_array_free(keep_new, TRUE);
    if (keep_ref) g_ptr_array_free(keep_ref, TRUE);
    return count;
}

static GPtrArray *table_names(LibmsiDatabase *db)
{
    GPtrArray *names = g_ptr_array_new_with_free_func(g_free), *rows = select_all(db, "SELECT `Name` FROM `_Tables`");
    for (guint i = 0; rows && i < rows->len; i++) g_ptr_array_add(names, libmsi_record_get_string(rows->pdata[i], 1));
    if (rows) g_ptr_array_free(rows, TRUE);
    return names;
}

static gboolean has_name(GPtrArray *names, const char *name)
{
    for (guint i = 0; i < names->len; i++) if (!strcmp(names->pdata[i], name)) return TRUE;
    return FALSE;
}

/* A compound file with the class id of a transform and these streams; FALSE when it cannot be written. */
static gboolean write_storage(const char *path, GPtrArray *names, GPtrArray *data)
{
    static const guint8 transform_class[16] = { 0x82, 0x10, 0x0c, 0x00, 0, 0, 0, 0, 0xc0, 0, 0, 0, 0, 0, 0, 0x46 };
    GsfOutput *sink = gsf_output_stdio_new(path, NULL);
    if (!sink) return FALSE;
    GsfOutfile *ole = gsf_outfile_msole_new(sink);
    g_object_unref(sink);
    gsf_outfile_msole_set_class_id(GSF_OUTFILE_MSOLE(ole), transform_class);
    for (guint i = 0; i < names->len; i++) {
        gsize size;
        const guint8 *bytes = g_bytes_get_data(data->pdata[i], &size);
        GsfOutput *child = gsf_outfile_new_child(ole, names->pdata[i], FALSE);
        if (size) gsf_output_write(child, size, bytes);
        gsf_output_close(child);
        g_object_unref(child);
    }
    gboolean ok = gsf_output_close(GSF_OUTPUT(ole));
    g_object_unref(ole);
    return ok;
}

static void add_table_stream(Transform *t, const char *table, GByteArray *rows)
{
    if (rows->len) add_stream(t, stream_name(table, TRUE), g_byte_array_free_to_bytes(rows));
    else g_byte_array_free(rows, TRUE);
}

/* The string pool, in UTF-8 (code page 65001): per string its byte length and a use count. */
static void add_string_pool(Transform *t)
{
    GByteArray *pool = g_byte_array_new(), *data = g_byte_array_new();
    put(pool, 65001, 4);
    for (guint i = 0; i < t->strings->len; i++) {
        const char *s = t->strings->pdata[i];
        guint32 len = strlen(s);
        if (len > 0xffff) { put(pool, 0, 2); put(pool, 1, 2); put(pool, len, 4); }
        else { put(pool, len, 2); put(pool, 1, 2); }
        g_byte_array_append(data, (const guint8 *) s, len);
    }
    g_ptr_array_insert(t->names, 0, stream_name("_StringPool", TRUE));
    g_ptr_array_insert(t->data, 0, g_byte_array_free_to_bytes(pool));
    g_ptr_array_insert(t->names, 1, stream_name("_StringData", TRUE));
    g_ptr_array_insert(t->data, 1, g_byte_array_free_to_bytes(data));
}

static void free_transform(Transform *t)
{
    g_ptr_array_free(t->strings, TRUE);
    g_hash_table_destroy(t->ids);
    g_ptr_array_free(t->names, TRUE);
    g_ptr_array_free(t->data, TRUE);
}

/* The differences that turn the reference database into db, as a transform file. Tables whose
 * columns changed are not taken (E_FUNCTION_FAILED); no difference gives E_NO_DATA and no file. */
static unsigned generate_transform(MSIHANDLE hdb, MSIHANDLE href, char *path)
{
    Handle *d = get(hdb, H_DB), *r = get(href, H_DB);
    if (!d || !r) { g_free(path); return E_INVALID_HANDLE; }
    Transform t = { g_ptr_array_new_with_free_func(g_free), g_hash_table_new(g_str_hash, g_str_equal),
                    g_ptr_array_new_with_free_func(g_free), g_ptr_array_new_with_free_func((GDestroyNotify) g_bytes_unref) };
    GPtrArray *names = table_names(d->obj), *old_names = table_names(r->obj);
    GByteArray *tables = g_byte_array_new(), *columns = g_byte_array_new();
    guint changes = 0;
    unsigned err = OK;
    for (guint i = 0; i < old_names->len; i++)
        if (!has_name(names, old_names->pdata[i])) {
            put(tables, 0, 2);
            put(tables, pool_id(&t, old_names->pdata[i]), 2);
            changes++;
        }
    for (guint i = 0; !err && i < names->len; i++) {
        const char *name = names->pdata[i];
        GArray *cols = columns_of(d->obj, name), *old_cols = NULL;
        gboolean is_new = !has_name(old_names, name);
        if (is_new) {
            put(tables, 1 << 8 | 1, 2);
            put(tables, pool_id(&t, name), 2);
            for (guint c = 0; c < cols->len; c++) {
                put(columns, 4 << 8 | 1, 2);
                put(columns, pool_id(&t, name), 2);
                put(columns, c + 1 + 0x8000, 2);
                put(columns, pool_id(&t, g_array_index(cols, Column, c).name), 2);
                put(columns, (g_array_index(cols, Column, c).type + 0x8000) & 0xffff, 2);
            }
            changes++;
        } else if (!same_columns(cols, old_cols = columns_of(r->obj, name)))
            err = set_error(E_FUNCTION_FAILED, "MsiDatabaseGenerateTransform: the columns of a table changed", name);
        if (!err) {
            GByteArray *rows = g_byte_array_new();
            changes += diff_table(&t, rows, d->obj, is_new ? NULL : r->obj, name, cols);
            add_table_stream(&t, name, rows);
        }
        free_columns(cols);
        if (old_cols) free_columns(old_cols);
    }
    add_table_stream(&t, "_Tables", tables);
    add_table_stream(&t, "_Columns", columns);
    add_string_pool(&t);
    if (!err && !changes) err = E_NO_DATA;
    if (!err && (!path || !write_storage(path, t.names, t.data))) err = set_error(E_OPEN_FAILED, "cannot write the transform", path);
    g_ptr_array_free(names, TRUE);
    g_ptr_array_free(old_names, TRUE);
    free_transform(&t);
    g_free(path);
    return err;
}

WA(unsigned, MsiDatabaseGenerateTransform, (MSIHANDLE hdb, MSIHANDLE href, const void *path, int reserved1, int reserved2),
   return generate_transform(hdb, href, utf8(path, wide));)

static char *property_value(LibmsiDatabase *db, const char *name)
{
    GPtrArray *rows = select_all(db, "SELECT `Property`, `Value` FROM `Property`");
    char *value = NULL;
    for (guint i = 0; rows && i < rows->len && !value; i++) {
        char *p = libmsi_record_get_string(rows->pdata[i], 1);
        if (!g_strcmp0(p, name)) value = libmsi_record_get_string(rows->pdata[i], 2);
        g_free(p);
    }
    if (rows) g_ptr_array_free(rows, TRUE);
    return value ? value : g_strdup("");
}

static char *summary_text(LibmsiDatabase *db, LibmsiProperty prop)
{
    LibmsiSummaryInfo *si = libmsi_summary_info_new(db, 0, NULL);
    const char *s = si && libmsi_summary_info_get_property_type(si, prop, NULL) == LIBMSI_PROPERTY_TYPE_STRING
        ? libmsi_summary_info_get_string(si, prop, NULL) : NULL;
    char *text = g_strdup(s ? s : "");
    if (si) g_object_unref(si);
    return text;
}

static int summary_int(LibmsiDatabase *db, LibmsiProperty prop)
{
    LibmsiSummaryInfo *si = libmsi_summary_info_new(db, 0, NULL);
    int value = si && libmsi_summary_info_get_property_type(si, prop, NULL) == LIBMSI_PROPERTY_TYPE_INT
        ? libmsi_summary_info_get_int(si, prop, NULL) : 0;
    if (si) g_object_unref(si);
    return value;
}

/* The summary information property set (FMTID F29F85E0-4FF9-1068-AB91-08002B27B3D9) of count
 * properties: VT_I2/VT_I4 with ints[i], VT_LPSTR with texts[i] (UTF-8, code page 65001). */
static GBytes *property_set(guint count, const guint *ids, const guint *types, const int *ints, char **texts)
{
    static const guint8 fmtid[16] = { 0xe0, 0x85, 0x9f, 0xf2, 0xf9, 0x4f, 0x68, 0x10, 0xab, 0x91, 0x08, 0x00, 0x2b, 0x27, 0xb3, 0xd9 };
    GByteArray *values = g_byte_array_new(), *out = g_byte_array_new();
    guint head = 8 + 8 * count, *offsets = g_new(guint, count);
    for (guint i = 0; i < count; i++) {
        offsets[i] = head + values->len;
        put(values, types[i], 4);
        if (types[i] != VT_LPSTR) put(values, types[i] == VT_I2 ? (guint32) ints[i] & 0xffff : (guint32) ints[i], 4);
        else {
            guint32 n = strlen(texts[i]) + 1;
            put(values, n, 4);
            g_byte_array_append(values, (const guint8 *) texts[i], n);
            while (values->len % 4) put(values, 0, 1);
        }
    }
    put(out, 0xfffe, 2);
    put(out, 0, 2);
    put(out, 0x00020006, 4);
    for (int i = 0; i < 4; i++) put(out, 0, 4);
    put(out, 1, 4);
    g_byte_array_append(out, fmtid, sizeof fmtid);
    put(out, 48, 4);
    put(out, head + values->len, 4);
    put(out, count, 4);
    for (guint i = 0; i < count; i++) { put(out, ids[i], 4); put(out, offsets[i], 4); }
    g_byte_array_append(out, values->data, values->len);
    g_byte_array_free(values, TRUE);
    g_free(offsets);
    return g_byte_array_free_to_bytes(out);
}

/* Adds "\005SummaryInformation" to a transform file: the reference's platform;languages as template,
 * db's as last author, "{old product code}old version;{new product code}new version;upgrade code" as
 * revision, the higher schema, and (validation << 16 | error conditions) as character count. */
static unsigned transform_summary(MSIHANDLE hdb, MSIHANDLE href, char *path, int conditions, int validation)
{
    Handle *d = get(hdb, H_DB), *r = get(href, H_DB);
    GsfInput *input = d && r && path ? gsf_input_stdio_new(path, NULL) : NULL;
    GsfInfile *ole = input ? gsf_infile_msole_new(input, NULL) : NULL;
    unsigned err = !d || !r ? E_INVALID_HANDLE : !ole ? set_error(E_OPEN_FAILED, "cannot read the transform", path) : OK;
    if (!err) {
        GPtrArray *names = g_ptr_array_new_with_free_func(g_free), *data = g_ptr_array_new_with_free_func((GDestroyNotify) g_bytes_unref);
        for (int i = 0; i < gsf_infile_num_children(ole); i++) {
            const char *name = gsf_infile_name_by_index(ole, i);
            if (!strcmp(name, "\005SummaryInformation")) continue;
            GsfInput *child = gsf_infile_child_by_index(ole, i);
            gsize size = gsf_input_size(child);
            g_ptr_array_add(names, g_strdup(name));
            g_ptr_array_add(data, g_bytes_new(size ? gsf_input_read(child, size, NULL) : NULL, size));
            g_object_unref(child);
        }
        char *old_code = property_value(r->obj, "ProductCode"), *old_version = property_value(r->obj, "ProductVersion");
        char *new_code = property_value(d->obj, "ProductCode"), *new_version = property_value(d->obj, "ProductVersion");
        char *upgrade = property_value(d->obj, "UpgradeCode");
        char *texts[] = { NULL, g_strdup("Transform"), summary_text(d->obj, LIBMSI_PROPERTY_SUBJECT),
                          summary_text(d->obj, LIBMSI_PROPERTY_AUTHOR), summary_text(d->obj, LIBMSI_PROPERTY_KEYWORDS),
                          summary_text(d->obj, LIBMSI_PROPERTY_COMMENTS), summary_text(r->obj, LIBMSI_PROPERTY_TEMPLATE),
                          summary_text(d->obj, LIBMSI_PROPERTY_TEMPLATE),
                          g_strdup_printf("%s%s;%s%s;%s", old_code, old_version, new_code, new_version, upgrade), NULL, NULL };
        static const guint ids[] = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 14, 16 };
        static const guint types[] = { VT_I2, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_LPSTR, VT_I4, VT_I4 };
        int ints[] = { 65001, 0, 0, 0, 0, 0, 0, 0, 0, MAX(summary_int(d->obj, LIBMSI_PROPERTY_VERSION), summary_int(r->obj, LIBMSI_PROPERTY_VERSION)),
                       validation << 16 | (conditions & 0xffff) };
        g_ptr_array_add(names, g_strdup("\005SummaryInformation"));
        g_ptr_array_add(data, property_set(G_N_ELEMENTS(ids), ids, types, ints, texts));
        g_object_unref(ole);
        g_object_unref(input);
        ole = NULL;
        input = NULL;
        if (!write_storage(path, names, data)) err = set_error(E_OPEN_FAILED, "cannot write the transform", path);
        for (guint i = 0; i < G_N_ELEMENTS(texts); i++) g_free(texts[i]);
        g_free(old_code); g_free(old_version); g_free(new_code); g_free(new_version); g_free(upgrade);
        g_ptr_array_free(names, TRUE);
        g_ptr_array_free(data, TRUE);
    }
    if (ole) g_object_unref(ole);
    if (input) g_object_unref(input);
    g_free(path);
    return err;
}

WA(unsigned, MsiCreateTransformSummaryInfo, (MSIHANDLE hdb, MSIHANDLE href, const void *path, int conditions, int validation),
   return transform_summary(hdb, href, utf8(path, wide), conditions, validation);)

/* ---- applying a transform: libmsi 0.101's libmsi_database_apply_transform finds no table of a
 * transform (it takes the packed stream name one byte too far), so MsiDatabaseApplyTransform reads
 * the transform here and writes each row with SQL, as Windows Installer applies it: a row whose
 * keys exist is updated, else inserted; mask 0 deletes it. ---- */

typedef struct { GPtrArray *strings; guint ref_bytes; GsfInfile *ole; } Source;

static GBytes *read_child(GsfInfile *ole, const char *packed_name)
{
    GsfInput *child = gsf_infile_child_by_name(ole, packed_name);
    if (!child) return NULL;
    gsize size = gsf_input_size(child);
    GBytes *bytes = g_bytes_new(size ? gsf_input_read(child, size, NULL) : NULL, size);
    g_object_unref(child);
    return bytes;
}

static GBytes *read_table_stream(GsfInfile *ole, const char *table)
{
    char *name = stream_name(table, TRUE);
    GBytes *bytes = read_child(ole, name);
    g_free(name);
    return bytes;
}

static guint32 get_le(const guint8 *p, int n)
{
    guint32 v = 0;
    for (int i = n - 1; i >= 0; i--) v = v << 8 | p[i];
    return v;
}

/* The transform's strings (id n at index n, converted to UTF-8 from the pool's code page). */
static gboolean load_strings(Source *s)
{
    GBytes *pool = read_table_stream(s->ole, "_StringPool"), *data = read_table_stream(s->ole, "_StringData");
    gsize np = 0, nd = 0, offset = 0;
    const guint8 *p = pool ? g_bytes_get_data(pool, &np) : NULL, *d = data ? g_bytes_get_data(data, &nd) : NULL;
    s->strings = g_ptr_array_new_with_free_func(g_free);
    g_ptr_array_add(s->strings, NULL);
    guint codepage = np >= 4 ? get_le(p, 2) | (get_le(p + 2, 2) & 0x7fff) << 16 : 0;
    s->ref_bytes = np >= 4 && get_le(p + 2, 2) & 0x8000 ? 3 : 2;
    char *charset = codepage && codepage != 65001 ? g_strdup_printf("CP%u", codepage) : NULL;
    for (gsize i = 4; i + 4 <= np; i += 4) {
        guint32 len = get_le(p + i, 2), refs = get_le(p + i + 2, 2);
        if (!len && refs && i + 8 <= np) { len = get_le(p + i + 4, 4); i += 4; }
        if (offset + len > nd) break;
        char *text = !len ? NULL : charset ? g_convert((const char *) d + offset, len, "UTF-8", charset, NULL, NULL, NULL)
            : g_strndup((const char *) d + offset, len);
        g_ptr_array_add(s->strings, text);
        offset += len;
    }
    g_free(charset);
    if (pool) g_bytes_unref(pool);
    if (data) g_bytes_unref(data);
    return pool && data;
}

static gboolean run_sql(LibmsiDatabase *db, const char *sql, LibmsiRecord *params, gboolean *found)
{
    LibmsiQuery *q = libmsi_query_new(db, sql, NULL);
    gboolean ok = q && libmsi_query_execute(q, params, NULL);
    if (ok && found) {
        LibmsiRecord *r = libmsi_query_fetch(q, NULL);
        *found = r != NULL;
        if (r) g_object_unref(r);
    }
    if (q) g_object_unref(q);
    return ok;
}

/* The type of a column as CREATE TABLE writes it. */
static void column_sql(GString *sql, const Column *c)
{
    int size = c->type & 0xff;
    g_string_append_printf(sql, "`%s` ", c->name);
    if (IS_BINARY(c->type)) g_string_append(sql, "OBJECT");
    else if (!(c->type & T_STRING)) g_string_append(sql, size <= 2 ? "SHORT" : "LONG");
    else if (size) g_string_append_printf(sql, "CHAR(%d)", size);
    else g_string_append(sql, "LONGCHAR");
    if (!(c->type & T_NULLABLE)) g_string_append(sql, " NOT NULL");
    if (c->type & 0x200) g_string_append(sql, " LOCALIZABLE");
}

typedef struct { char kind; int number; char *text; GBytes *bytes; } Value;  /* kind 0: null */

static void set_value(LibmsiRecord *rec, guint field, const Value *v)
{
    if (v->kind == 'i') libmsi_record_set_int(rec, field, v->number);
    else if (v->kind == 's') libmsi_record_set_string(rec, field, v->text);
    else if (v->kind == 'v') {
        GInputStream *in = g_memory_input_stream_new_from_bytes(v->bytes);
        libmsi_record_set_stream(rec, field, in, g_bytes_get_size(v->bytes), NULL, NULL);
        g_object_unref(in);
    }
}

/* The columns of the statement, in order: keys or non-keys of the present ones, or all present. */
static LibmsiRecord *statement_values(GArray *cols, Value *vals, gboolean *present, int which, GString *sql, const char *format)
{
    guint n = 0;
    for (guint i = 0; i < cols->len; i++)
        if (present[i] && (which < 0 || !(g_array_index(cols, Column, i).type & T_KEY) == !which)) n++;
    LibmsiRecord *rec = libmsi_record_new(n);
    n = 0;
    for (guint i = 0; i < cols->len; i++)
        if (present[i] && (which < 0 || !(g_array_index(cols, Column, i).type & T_KEY) == !which)) {
            if (sql) g_string_append_printf(sql, format, n ? (which == 1 ? " AND " : ", ") : "", g_array_index(cols, Column, i).name);
            set_value(rec, ++n, &vals[i]);
        }
    return rec;
}

static void append_record(LibmsiRecord *dst, guint *at, GArray *cols, Value *vals, gboolean *present, int which)
{
    for (guint i = 0; i < cols->len; i++)
        if (present[i] && (which < 0 || !(g_array_index(cols, Column, i).type & T_KEY) == !which)) set_value(dst, ++*at, &vals[i]);
}

/* Applies the rows of one table stream; FALSE when a row cannot be read or written. */
static gboolean apply_rows(LibmsiDatabase *db, Source *s, const char *table, GArray *cols, GBytes *stream)
{
    gsize size;
    const guint8 *p = g_bytes_get_data(stream, &size);
    gboolean ok = TRUE;
    for (gsize pos = 0; ok && pos + 2 <= size;) {
        guint mask = get_le(p + pos, 2), count = mask & 1 ? MIN(mask >> 8, cols->len) : cols->len, nvalues = 0;
        Value *vals = g_new0(Value, cols->len);
        gboolean *present = g_new0(gboolean, cols->len);
        GString *stream_key = g_string_new(table);
        pos += 2;
        for (guint i = 0; ok && i < count; i++) {
            int type = g_array_index(cols, Column, i).type;
            if (!(type & T_KEY) && !(mask & 1) && !(mask & 1u << i)) continue;
            guint n = IS_BINARY(type) || type & T_STRING ? s->ref_bytes : (type & 0xff) <= 2 ? 2 : 4;
            if (pos + n > size) { ok = FALSE; break; }
            guint32 raw = get_le(p + pos, n);
            pos += n;
            present[i] = TRUE;
            nvalues += !(type & T_KEY);
            if (IS_BINARY(type)) {
                char *name = stream_name(stream_key->str, FALSE);
                vals[i].bytes = read_child(s->ole, name);
                vals[i].kind = vals[i].bytes ? 'v' : 0;
                g_free(name);
            } else if (type & T_STRING) {
                vals[i].text = raw < s->strings->len ? g_ptr_array_index(s->strings, raw) : NULL;
                vals[i].kind = vals[i].text ? 's' : 0;
            } else if (raw) {
                vals[i].number = n == 2 ? (int) raw - 0x8000 : (int) (raw ^ 0x80000000u);
                vals[i].kind = 'i';
            }
            if (type & T_KEY) {
                if (vals[i].kind == 'i') g_string_append_printf(stream_key, ".%d", vals[i].number);
                else g_string_append_printf(stream_key, ".%s", vals[i].text ? vals[i].text : "");
            }
        }
        if (ok) {
            GString *where = g_string_new(NULL), *sql = g_string_new(NULL);
            LibmsiRecord *keys = statement_values(cols, vals, present, 1, where, "%s`%s` = ?");
            gboolean found = FALSE;
            g_string_printf(sql, "SELECT * FROM `%s` WHERE %s", table, where->str);
            ok = run_sql(db, sql->str, keys, &found);
            LibmsiRecord *params = NULL;
            if (ok && !mask) {
                g_string_printf(sql, "DELETE FROM `%s` WHERE %s", table, where->str);
                params = g_object_ref(keys);
            } else if (ok && found && nvalues) {
                g_string_printf(sql, "UPDATE `%s` SET ", table);
                LibmsiRecord *set = statement_values(cols, vals, present, 0, sql, "%s`%s` = ?");
                guint at = 0;
                params = libmsi_record_new(libmsi_record_get_field_count(set) + libmsi_record_get_field_count(keys));
                append_record(params, &at, cols, vals, present, 0);
                append_record(params, &at, cols, vals, present, 1);
                g_string_append_printf(sql, " WHERE %s", where->str);
                g_object_unref(set);
            } else if (ok && !found) {
                GString *marks = g_string_new(NULL);
                g_string_printf(sql, "INSERT INTO `%s` (", table);
                params = statement_values(cols, vals, present, -1, sql, "%s`%s`");
                for (guint i = 0; i < libmsi_record_get_field_count(params); i++) g_string_append(marks, i ? ", ?" : "?");
                g_string_append_printf(sql, ") VALUES (%s)", marks->str);
                g_string_free(marks, TRUE);
            }
            if (params) ok = run_sql(db, sql->str, params, NULL);
            if (params) g_object_unref(params);
            g_object_unref(keys);
            g_string_free(where, TRUE);
            g_string_free(sql, TRUE);
        }
        for (guint i = 0; i < cols->len; i++) if (vals[i].bytes) g_bytes_unref(vals[i].bytes);
        g_free(vals);
        g_free(present);
        g_string_free(stream_key, TRUE);
    }
    return ok;
}

/* New tables (rows of _Tables and their _Columns) are created first, then every table stream is
 * applied, then dropped tables go. */
static unsigned apply_transform_file(LibmsiDatabase *db, const char *path)
{
    GsfInput *input = gsf_input_stdio_new(path, NULL);
    Source s = { NULL, 2, input ? GSF_INFILE(gsf_infile_msole_new(input, NULL)) : NULL };
    if (input) g_object_unref(input);
    if (!s.ole || !load_strings(&s)) {
        if (s.ole) g_object_unref(s.ole);
        if (s.strings) g_ptr_array_free(s.strings, TRUE);
        return set_error(1624, "cannot read the transform", path);
    }
    gboolean ok = TRUE;
    GPtrArray *names = table_names(db), *dropped = g_ptr_array_new_with_free_func(g_free), *created = g_ptr_array_new_with_free_func(g_free);
    GBytes *tables = read_table_stream(s.ole, "_Tables"), *columns = read_table_stream(s.ole, "_Columns");
    gsize nt = 0, nc = 0;
    const guint8 *t = tables ? g_bytes_get_data(tables, &nt) : NULL, *c = columns ? g_bytes_get_data(columns, &nc) : NULL;
    for (gsize pos = 0; pos + 2 + s.ref_bytes <= nt; pos += 2 + s.ref_bytes) {
        guint id = get_le(t + pos + 2, s.ref_bytes);
        const char *name = id < s.strings->len ? g_ptr_array_index(s.strings, id) : NULL;
        if (name) g_ptr_array_add(get_le(t + pos, 2) ? created : dropped, g_strdup(name));
    }
    for (guint i = 0; ok && i < created->len; i++) {
        if (has_name(names, created->pdata[i])) continue;
        GArray *cols = g_array_new(FALSE, TRUE, sizeof(Column));
        for (gsize pos = 0, row; pos + 2 <= nc && pos + (row = get_le(c + pos, 2) ? 6 + 2 * s.ref_bytes : 4 + s.ref_bytes) <= nc; pos += row) {
            guint id = get_le(c + pos + 2, s.ref_bytes), number = get_le(c + pos + 2 + s.ref_bytes, 2) - 0x8000;
            guint name = get_le(c + pos + 4 + s.ref_bytes, s.ref_bytes);
            if (row > 4 + s.ref_bytes && id < s.strings->len && !g_strcmp0(g_ptr_array_index(s.strings, id), created->pdata[i])
                && name < s.strings->len && number >= 1) {
                Column col = { g_strdup(g_ptr_array_index(s.strings, name)), (int) get_le(c + pos + 4 + 2 * s.ref_bytes, 2) - 0x8000 };
                if (number > cols->len) g_array_set_size(cols, number);
                g_free(g_array_index(cols, Column, number - 1).name);
                g_array_index(cols, Column, number - 1) = col;
            }
        }
        GString *sql = g_string_new(NULL), *keys = g_string_new(NULL);
        g_string_printf(sql, "CREATE TABLE `%s` (", (char *) created->pdata[i]);
        for (guint k = 0; k < cols->len; k++) {
            Column *col = &g_array_index(cols, Column, k);
            if (!col->name) { ok = FALSE; break; }
            if (k) g_string_append(sql, ", ");
            column_sql(sql, col);
            if (col->type & T_KEY) g_string_append_printf(keys, "%s`%s`", keys->len ? ", " : "", col->name);
        }
        g_string_append_printf(sql, " PRIMARY KEY %s)", keys->str);
        ok = ok && cols->len && run_sql(db, sql->str, NULL, NULL);
        g_string_free(sql, TRUE);
        g_string_free(keys, TRUE);
        free_columns(cols);
    }
    g_ptr_array_free(names, TRUE);
    names = table_names(db);
    for (guint i = 0; ok && i < names->len; i++) {
        GBytes *rows = read_table_stream(s.ole, names->pdata[i]);
        if (!rows) continue;
        GArray *cols = columns_of(db, names->pdata[i]);
        ok = apply_rows(db, &s, names->pdata[i], cols, rows);
        free_columns(cols);
        g_bytes_unref(rows);
    }
    for (guint i = 0; ok && i < dropped->len; i++) {
        char *sql = g_strdup_printf("DROP TABLE `%s`", (char *) dropped->pdata[i]);
        ok = !has_name(names, dropped->pdata[i]) || run_sql(db, sql, NULL, NULL);
        g_free(sql);
    }
    if (tables) g_bytes_unref(tables);
    if (columns) g_bytes_unref(columns);
    g_ptr_array_free(names, TRUE);
    g_ptr_array_free(dropped, TRUE);
    g_ptr_array_free(created, TRUE);
    g_ptr_array_free(s.strings, TRUE);
    g_object_unref(s.ole);
    return ok ? OK : set_error(1624, "the transform does not fit the database", path);
}
