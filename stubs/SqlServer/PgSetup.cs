// Stands in for SQL Server: what each PostgreSQL database gets so that translated T-SQL runs on it — the dbo schema,
// stored procedure storage, the catalog views sys.objects/schemas/columns/types/indexes/foreign_keys and their kin, OBJECT_ID, GETDATE, SCOPE_IDENTITY, DATEDIFF,
// string '+', nvarchar = int, sql_variant values that keep their base type, and bit columns that accept 0/1.
namespace SqlServerStandIn
{
    /// <summary>
    /// SCOPE_IDENTITY in this stub returns lastval(), the latest value any sequence gave out in the
    /// session, whatever scope or trigger took it. SQL Server returns only the last identity
    /// inserted in the current scope. DATEDIFF and DATEADD here match only spelled-out unit names
    /// such as 'month'. Abbreviations like 'mm' or 'dd', and 'day' itself, fall through to the
    /// branch that counts days. SQL Server accepts those abbreviations as their own units.
    /// </summary>
    public static class PgSetup
    {
        /// <summary>
        /// ISNUMERIC here returns 1 only for plain decimal or exponent forms, so a lone '$' or '+'
        /// gives 0; SQL Server returns 1 for them. sys.types here gives each type its PostgreSQL
        /// oid as system_type_id, while SQL Server has fixed type ids. sys.objects here marks every
        /// function 'IF', while SQL Server tells FN, TF and IF apart. sys.indexes here uses the
        /// index oid as index_id, while SQL Server uses 0 for a heap and 1 for a clustered index.
        /// </summary>
        public const string Script = @"
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS standin;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE TABLE IF NOT EXISTS standin.procedures (
    object_id serial NOT NULL,
    schema_name text NOT NULL,
    name text NOT NULL,
    definition text NOT NULL,
    create_date timestamp NOT NULL DEFAULT localtimestamp,
    PRIMARY KEY (schema_name, name));
CREATE TABLE IF NOT EXISTS standin.names (lower_name text PRIMARY KEY, name text NOT NULL);

-- bit columns are boolean: let 0/1 stand for false/true as T-SQL does.
UPDATE pg_cast SET castcontext = 'i' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype AND castcontext <> 'i';

-- string concatenation with +
DO $$ BEGIN
    CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;

-- nvarchar compared with int: T-SQL converts the string to int (int ranks higher); '=' also serves IN.
CREATE OR REPLACE FUNCTION public.standin_eq(text, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::integer = $2';
CREATE OR REPLACE FUNCTION public.standin_eq(integer, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = $2::integer';
DO $$ BEGIN
    CREATE OPERATOR public.= (LEFTARG = text, RIGHTARG = integer, FUNCTION = public.standin_eq);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;
DO $$ BEGIN
    CREATE OPERATOR public.= (LEFTARG = integer, RIGHTARG = text, FUNCTION = public.standin_eq);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;

-- sql_variant keeps a string as its text and a value of another base type (given through the casts below) as
-- chr(1) || T-SQL base type || chr(1) || text, so that it comes back in that type (SqlType.FromVariant).
DO $$
DECLARE
    source record;
BEGIN
    CREATE TYPE public.sql_variant;
    CREATE FUNCTION public.sql_variant_in(cstring) RETURNS public.sql_variant LANGUAGE internal IMMUTABLE STRICT AS 'textin';
    CREATE FUNCTION public.sql_variant_out(public.sql_variant) RETURNS cstring LANGUAGE internal IMMUTABLE STRICT AS 'textout';
    CREATE FUNCTION public.sql_variant_recv(internal) RETURNS public.sql_variant LANGUAGE internal IMMUTABLE STRICT AS 'textrecv';
    CREATE FUNCTION public.sql_variant_send(public.sql_variant) RETURNS bytea LANGUAGE internal IMMUTABLE STRICT AS 'textsend';
    CREATE TYPE public.sql_variant (INPUT = public.sql_variant_in, OUTPUT = public.sql_variant_out,
        RECEIVE = public.sql_variant_recv, SEND = public.sql_variant_send, LIKE = text);
    CREATE CAST (text AS public.sql_variant) WITHOUT FUNCTION AS ASSIGNMENT;
    CREATE CAST (varchar AS public.sql_variant) WITHOUT FUNCTION AS ASSIGNMENT;
    FOR source IN SELECT * FROM (VALUES ('smallint', 'smallint'), ('integer', 'int'), ('bigint', 'bigint'), ('numeric', 'decimal'),
        ('real', 'real'), ('double precision', 'float'), ('boolean', 'bit'), ('timestamp', 'datetime'), ('date', 'date'),
        ('time', 'time'), ('uuid', 'uniqueidentifier')) AS t (pg, tsql)
    LOOP
        EXECUTE format('CREATE FUNCTION public.sql_variant(%s) RETURNS public.sql_variant LANGUAGE sql IMMUTABLE AS %L', source.pg,
            format('SELECT CAST(chr(1) || %L || chr(1) || $1 AS public.sql_variant)', source.tsql));
        EXECUTE format('CREATE CAST (%s AS public.sql_variant) WITH FUNCTION public.sql_variant(%s) AS ASSIGNMENT', source.pg, source.pg);
    END LOOP;
EXCEPTION WHEN duplicate_object THEN NULL;
END $$;

CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp(3) LANGUAGE sql STABLE
    AS 'SELECT statement_timestamp()::timestamp(3)';
CREATE OR REPLACE FUNCTION public.getutcdate() RETURNS timestamp(3) LANGUAGE sql STABLE
    AS $f$SELECT (statement_timestamp() AT TIME ZONE 'UTC')::timestamp(3)$f$;
CREATE OR REPLACE FUNCTION public.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $f$
BEGIN
    RETURN lastval();
EXCEPTION WHEN object_not_in_prerequisite_state THEN
    RETURN NULL;
END $f$;
CREATE OR REPLACE FUNCTION public.len(text) RETURNS integer LANGUAGE sql IMMUTABLE
    AS $f$SELECT length(rtrim($1, ' '))$f$;
CREATE OR REPLACE FUNCTION public.charindex(text, text, integer DEFAULT 1) RETURNS integer LANGUAGE sql IMMUTABLE
    AS $f$SELECT CASE WHEN strpos(substr($2, greatest($3, 1)), $1) = 0 THEN 0 ELSE strpos(substr($2, greatest($3, 1)), $1) + greatest($3, 1) - 1 END$f$;
CREATE OR REPLACE FUNCTION public.isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE
    AS $f$SELECT CASE WHEN $1 ~ '^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)([eE][-+]?[0-9]+)?\s*$' THEN 1 ELSE 0 END$f$;
CREATE OR REPLACE FUNCTION public.db_name() RETURNS text LANGUAGE sql STABLE AS 'SELECT current_database()::text';
CREATE OR REPLACE FUNCTION public.db_id(text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE
    AS 'SELECT oid::integer FROM pg_database WHERE datname = lower(coalesce($1, current_database()))';
CREATE OR REPLACE FUNCTION public.datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
SELECT (CASE $1
    WHEN 'year' THEN date_part('year', $3) - date_part('year', $2)
    WHEN 'quarter' THEN (date_part('year', $3) * 4 + date_part('quarter', $3)) - (date_part('year', $2) * 4 + date_part('quarter', $2))
    WHEN 'month' THEN (date_part('year', $3) * 12 + date_part('month', $3)) - (date_part('year', $2) * 12 + date_part('month', $2))
    WHEN 'week' THEN (date_trunc('week', $3 + interval '1 day')::date - date_trunc('week', $2 + interval '1 day')::date) / 7
    WHEN 'hour' THEN floor(date_part('epoch', date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)
    WHEN 'minute' THEN floor(date_part('epoch', date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)
    WHEN 'second' THEN date_part('epoch', date_trunc('second', $3) - date_trunc('second', $2))
    WHEN 'millisecond' THEN floor(date_part('epoch', $3 - $2) * 1000)
    ELSE $3::date - $2::date END)::integer
$f$;
CREATE OR REPLACE FUNCTION public.dateadd(text, numeric, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $f$
SELECT CASE $1
    WHEN 'year' THEN $3 + make_interval(years => $2::integer)
    WHEN 'quarter' THEN $3 + make_interval(months => 3 * $2::integer)
    WHEN 'month' THEN $3 + make_interval(months => $2::integer)
    WHEN 'week' THEN $3 + make_interval(weeks => $2::integer)
    WHEN 'hour' THEN $3 + make_interval(hours => $2::integer)
    WHEN 'minute' THEN $3 + make_interval(mins => $2::integer)
    WHEN 'second' THEN $3 + make_interval(secs => $2::integer)
    WHEN 'millisecond' THEN $3 + make_interval(secs => $2 / 1000.0)
    ELSE $3 + make_interval(days => $2::integer) END
$f$;
CREATE OR REPLACE FUNCTION public.datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
SELECT (CASE $1 WHEN 'dow' THEN date_part('dow', $2) + 1
    WHEN 'millisecond' THEN floor(date_part('milliseconds', $2))::integer % 1000
    ELSE date_part($1, $2) END)::integer
$f$;

CREATE OR REPLACE VIEW sys.schemas AS
    SELECT n.oid::integer AS schema_id, n.nspname::varchar(128) AS name
    FROM pg_namespace n
    WHERE n.nspname NOT LIKE 'pg\_%' AND n.nspname NOT IN ('information_schema', 'standin', 'sys', 'public');
CREATE OR REPLACE VIEW sys.databases AS
    SELECT d.oid::integer AS database_id, d.datname::varchar(128) AS name
    FROM pg_database d WHERE NOT d.datistemplate AND d.datname <> 'postgres';
CREATE OR REPLACE FUNCTION public.schema_id(text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE
    AS 'SELECT schema_id FROM sys.schemas WHERE name = lower(coalesce($1, ''dbo''))';
CREATE OR REPLACE VIEW sys.objects AS
    SELECT c.oid::integer AS object_id, c.relname::varchar(128) AS name, c.relnamespace::integer AS schema_id,
        CAST(CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END AS char(2)) AS type,
        CAST(CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END AS varchar(60)) AS type_desc
    FROM pg_class c JOIN sys.schemas s ON s.schema_id = c.relnamespace::integer
    WHERE c.relkind IN ('r', 'v', 'p')
    UNION ALL
    SELECT 1000000000 + p.object_id, p.name::varchar(128), s.schema_id, CAST('P' AS char(2)), CAST('SQL_STORED_PROCEDURE' AS varchar(60))
    FROM standin.procedures p JOIN sys.schemas s ON s.name = p.schema_name
    UNION ALL
    SELECT f.oid::integer, f.proname::varchar(128), f.pronamespace::integer, CAST('IF' AS char(2)), CAST('SQL_INLINE_TABLE_VALUED_FUNCTION' AS varchar(60))
    FROM pg_proc f JOIN sys.schemas s ON s.schema_id = f.pronamespace::integer;
CREATE OR REPLACE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE OR REPLACE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE OR REPLACE VIEW sys.procedures AS SELECT * FROM sys.objects WHERE type = 'P';
CREATE OR REPLACE VIEW sys.types AS
    SELECT t.oid::integer AS user_type_id, t.oid::integer AS system_type_id,
        CAST(CASE t.typname WHEN 'int8' THEN 'bigint' WHEN 'int4' THEN 'int' WHEN 'int2' THEN 'smallint' WHEN 'bool' THEN 'bit'
            WHEN 'numeric' THEN 'decimal' WHEN 'float8' THEN 'float' WHEN 'float4' THEN 'real' WHEN 'timestamp' THEN 'datetime'
            WHEN 'timestamptz' THEN 'datetimeoffset' WHEN 'varchar' THEN 'nvarchar' WHEN 'text' THEN 'nvarchar' WHEN 'bpchar' THEN 'nchar'
            WHEN 'uuid' THEN 'uniqueidentifier' WHEN 'bytea' THEN 'varbinary' ELSE t.typname END AS varchar(128)) AS name
    FROM pg_type t;
CREATE OR REPLACE VIEW sys.columns AS
    SELECT a.attrelid::integer AS object_id, a.attname::varchar(128) AS name, a.attnum::integer AS column_id,
        NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, a.atttypid::integer AS user_type_id,
        CAST(CASE WHEN a.atttypid IN ('text'::regtype, 'bytea'::regtype) OR a.atttypmod < 4 AND a.atttypid IN ('varchar'::regtype, 'bpchar'::regtype) THEN -1
            WHEN a.atttypid IN ('varchar'::regtype, 'bpchar'::regtype) THEN 2 * (a.atttypmod - 4) ELSE a.attlen END AS smallint) AS max_length,
        CAST(CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod >= 4 THEN ((a.atttypmod - 4) >> 16) & 65535 ELSE 0 END AS smallint) AS precision,
        CAST(CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod >= 4 THEN (a.atttypmod - 4) & 65535 ELSE 0 END AS smallint) AS scale,
        CAST(CASE WHEN d.oid IS NULL THEN 0 ELSE d.oid::integer END AS integer) AS default_object_id
    FROM pg_attribute a JOIN sys.objects o ON o.object_id = a.attrelid::integer
    LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
    WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE OR REPLACE VIEW sys.default_constraints AS
    SELECT d.oid::integer AS object_id, ('df_' || c.relname || '_' || a.attname)::varchar(128) AS name, d.adrelid::integer AS parent_object_id,
        a.attnum::integer AS parent_column_id, CAST(CASE pg_get_expr(d.adbin, d.adrelid) WHEN 'true' THEN '((1))' WHEN 'false' THEN '((0))'
            ELSE '(' || pg_get_expr(d.adbin, d.adrelid) || ')' END AS text) AS definition
    FROM pg_attrdef d JOIN pg_class c ON c.oid = d.adrelid JOIN pg_attribute a ON a.attrelid = d.adrelid AND a.attnum = d.adnum;
CREATE OR REPLACE VIEW sys.indexes AS
    SELECT i.indrelid::integer AS object_id, i.indexrelid::integer AS index_id, c.relname::varchar(128) AS name,
        i.indisprimary AS is_primary_key, (con.contype = 'u') IS TRUE AS is_unique_constraint, i.indisunique AS is_unique,
        CAST(CASE WHEN i.indisclustered OR i.indisprimary THEN 1 ELSE 2 END AS smallint) AS type
    FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid LEFT JOIN pg_constraint con ON con.conindid = i.indexrelid AND con.contype IN ('p', 'u');
CREATE OR REPLACE VIEW sys.index_columns AS
    SELECT i.indrelid::integer AS object_id, i.indexrelid::integer AS index_id, k.n::integer AS key_ordinal, i.indkey[k.n - 1]::integer AS column_id
    FROM pg_index i CROSS JOIN LATERAL generate_series(1, i.indnkeyatts) AS k(n);
CREATE OR REPLACE VIEW sys.foreign_keys AS
    SELECT con.oid::integer AS object_id, con.conname::varchar(128) AS name, con.conrelid::integer AS parent_object_id, con.confrelid::integer AS referenced_object_id
    FROM pg_constraint con WHERE con.contype = 'f';
CREATE OR REPLACE VIEW sys.foreign_key_columns AS
    SELECT con.oid::integer AS constraint_object_id, k.n::integer AS constraint_column_id, con.conrelid::integer AS parent_object_id,
        con.conkey[k.n]::integer AS parent_column_id, con.confrelid::integer AS referenced_object_id, con.confkey[k.n]::integer AS referenced_column_id
    FROM pg_constraint con CROSS JOIN LATERAL generate_series(1, array_length(con.conkey, 1)) AS k(n) WHERE con.contype = 'f';

CREATE OR REPLACE FUNCTION standin.drop_constraint(tbl text, cname text) RETURNS void LANGUAGE plpgsql AS $f$
DECLARE
    col text;
BEGIN
    IF EXISTS (SELECT 1 FROM pg_constraint WHERE conrelid = tbl::regclass AND lower(conname) = lower(cname)) THEN
        EXECUTE format('ALTER TABLE %s DROP CONSTRAINT %I', tbl, lower(cname));
        RETURN;
    END IF;
    SELECT a.attname INTO col FROM sys.default_constraints d
    JOIN pg_attribute a ON a.attrelid = d.parent_object_id AND a.attnum = d.parent_column_id
    WHERE d.parent_object_id = tbl::regclass::integer AND lower(d.name) = lower(cname);
    IF col IS NULL THEN
        RAISE EXCEPTION '''%'' is not a constraint.', cname;
    END IF;
    EXECUTE format('ALTER TABLE %s ALTER COLUMN %I DROP DEFAULT', tbl, col);
END $f$;

-- SQL Server binds a view to its columns when it runs: a column may be dropped under a view and added again. Here the
-- views that read the column are kept in standin.pending_views and dropped with it, and made again once they can be.
CREATE TABLE IF NOT EXISTS standin.pending_views (schema_name text NOT NULL, view_name text NOT NULL, definition text NOT NULL, level integer NOT NULL);
CREATE OR REPLACE FUNCTION standin.restore_views() RETURNS void LANGUAGE plpgsql AS $f$
DECLARE
    v record;
BEGIN
    FOR v IN SELECT * FROM standin.pending_views ORDER BY level LOOP
        BEGIN
            EXECUTE format('CREATE VIEW %I.%I AS %s', v.schema_name, v.view_name, v.definition);
            DELETE FROM standin.pending_views WHERE schema_name = v.schema_name AND view_name = v.view_name;
        EXCEPTION WHEN others THEN
            NULL;
        END;
    END LOOP;
END $f$;
CREATE OR REPLACE FUNCTION standin.keep_dependent_views(rel text, col text) RETURNS void LANGUAGE plpgsql AS $f$
BEGIN
    INSERT INTO standin.pending_views (schema_name, view_name, definition, level)
    WITH RECURSIVE deps(oid, level) AS (
        SELECT r.ev_class, 1 FROM pg_depend d JOIN pg_rewrite r ON r.oid = d.objid
        LEFT JOIN pg_attribute a ON a.attrelid = d.refobjid AND a.attnum = d.refobjsubid
        WHERE d.refobjid = rel::regclass AND (col IS NULL OR a.attname = lower(col)) AND r.ev_class <> rel::regclass
        UNION
        SELECT r.ev_class, deps.level + 1 FROM deps JOIN pg_depend d ON d.refobjid = deps.oid JOIN pg_rewrite r ON r.oid = d.objid
        WHERE r.ev_class <> deps.oid)
    SELECT n.nspname, c.relname, pg_get_viewdef(c.oid), max(deps.level)
    FROM deps JOIN pg_class c ON c.oid = deps.oid JOIN pg_namespace n ON n.oid = c.relnamespace
    GROUP BY n.nspname, c.relname, c.oid;
END $f$;
CREATE OR REPLACE FUNCTION standin.drop_column(tbl text, col text) RETURNS void LANGUAGE plpgsql AS $f$
BEGIN
    PERFORM standin.keep_dependent_views(tbl, col);
    EXECUTE format('ALTER TABLE %s DROP COLUMN %I CASCADE', tbl, lower(col));
END $f$;
CREATE OR REPLACE FUNCTION standin.drop_view(name text) RETURNS void LANGUAGE plpgsql AS $f$
BEGIN
    PERFORM standin.keep_dependent_views(name, NULL);
    EXECUTE format('DROP VIEW %s CASCADE', name);
END $f$;

CREATE OR REPLACE FUNCTION public.object_id(objname text, objtype text DEFAULT NULL) RETURNS integer LANGUAGE plpgsql STABLE AS $f$
DECLARE
    parts text[];
    schema_part text;
    object_part text;
    result integer;
BEGIN
    parts := string_to_array(lower(replace(replace(replace(objname, '[', ''), ']', ''), '""', '')), '.');
    object_part := parts[array_length(parts, 1)];
    IF left(object_part, 1) = '#' THEN
        SELECT c.oid::integer INTO result FROM pg_class c WHERE c.relname = object_part AND c.relnamespace = pg_my_temp_schema();
        RETURN result;
    END IF;
    IF array_length(parts, 1) > 1 THEN
        schema_part := parts[array_length(parts, 1) - 1];
    END IF;
    IF schema_part IS NULL OR schema_part = '' THEN
        schema_part := 'dbo';
    END IF;
    SELECT o.object_id INTO result FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id
    WHERE s.name = schema_part AND o.name = object_part AND (objtype IS NULL OR o.type = upper(objtype));
    RETURN result;
END $f$;
";
    }
}
