-- CashOut database for PostgreSQL 15, standing in for the SQL Server database the data mappers in
-- CashOut.Data call. Every stored procedure "dbo.X" the mappers name is a function "X" here,
-- keeping SQL Server's parameter names (with the @) and giving every parameter DEFAULT NULL, so a
-- parameter the caller leaves out (a C# null) behaves like a procedure default.
--
-- Conventions:
--   * Reads return exactly the columns the mapper reads, under the names it reads them, with the
--     types it casts to (int -> integer, long -> bigint, bool -> boolean, DateTime -> timestamp,
--     decimal -> numeric, string -> text).
--   * Inserts return one row with the new key ("Id", or "ID" for ConsumosOrdenes).
--   * Updates and deletes return void. An update overwrites every column with what it is given
--     (the mappers always send the whole record); only columns the readers cannot take as NULL
--     keep their stored value when the parameter is NULL.
--   * Dates the mappers send as 'yyyy-MM-dd' text are declared text and bound inclusively: the
--     end date covers its whole day. A NULL or empty date means no bound.
--   * Username, Perfil and Tipo comparisons ignore case, like SQL Server's default collation.
--   * No foreign keys: the code stores placeholder ids (e.g. IdEstado 0) and tests create rows in
--     any order.

SET client_min_messages = warning;

-- ---------------------------------------------------------------------------------------------
-- Tables
-- ---------------------------------------------------------------------------------------------

CREATE TABLE "Bancos" (
    "Id"            serial PRIMARY KEY,
    "Nombre"        text,
    "Codigo"        text NOT NULL,
    "Estado"        boolean,
    "FechaRegistro" timestamp NOT NULL DEFAULT now()
);
CREATE INDEX "IX_Bancos_Codigo" ON "Bancos" ("Codigo");

CREATE TABLE "Clientes" (
    "Id"                  serial PRIMARY KEY,
    "Nombre"              text,
    "Identificacion"      text,
    "Estado"              boolean,
    "FechaRegistro"       timestamp,
    "IdUsuarioSistema"    integer,
    "Apodo"               text,
    "EmailNotificacion"   text,
    "CelularNotificacion" text,
    "UrlNotificacion"     text,
    "idMerchant"          text,
    "idTerminal"          text,
    "idForm"              text
);

-- Valor is signed: credits (recargas) positive, debits (dispersions) negative.
CREATE TABLE "ClientesMovimientos" (
    "Id"               serial PRIMARY KEY,
    "IdCliente"        integer,
    "Valor"            numeric(18,2),
    "FechaMovimiento"  timestamp,
    "Estado"           boolean,
    "FechaRegistro"    timestamp,
    "IdUsuarioSistema" integer,
    "Observacion"      text
);
CREATE INDEX "IX_ClientesMovimientos_IdCliente" ON "ClientesMovimientos" ("IdCliente");

CREATE TABLE "ConsumosOrdenes" (
    "ID"                serial PRIMARY KEY,
    "IdOrdenDispersion" integer NOT NULL,
    "ToUrl"             text,
    "Request"           text,
    "Response"          text,
    "FechaConsumo"      timestamp NOT NULL DEFAULT now()
);
CREATE INDEX "IX_ConsumosOrdenes_IdOrdenDispersion" ON "ConsumosOrdenes" ("IdOrdenDispersion");

CREATE TABLE "DatosSAP" (
    "Id"                     serial PRIMARY KEY,
    "IdOrdenDispersion"      integer NOT NULL,
    "NumeroCuenta"           text,
    "TipoCuenta"             text,
    "BancoReceptor"          text,
    "TipoCuentaReceptor"     text,
    "NumeroCuentaReceptor"   text,
    "IdentificacionReceptor" text,
    "NombreDestinatario"     text,
    "Descripcion"            text,
    "Valor"                  text,
    "CorreoElectronico"      text,
    "IdEstado"               integer NOT NULL,
    "Estado"                 boolean,
    "FechaRegistro"          timestamp,
    "IdUsuarioSistema"       integer,
    "CausalRechazo"          text,
    "Observacion"            text,
    "IdConsultaLaft"         integer,
    "Referencia"             text,
    "IdEstadoCumplimiento"   integer,
    "DocTipoReceptor"        text,
    "CausalInternaRechazo"   text
);
CREATE INDEX "IX_DatosSAP_IdOrdenDispersion" ON "DatosSAP" ("IdOrdenDispersion");
CREATE INDEX "IX_DatosSAP_FechaRegistro" ON "DatosSAP" ("FechaRegistro");
CREATE INDEX "IX_DatosSAP_Referencia" ON "DatosSAP" ("Referencia");

CREATE TABLE "Estados" (
    "Id"               serial PRIMARY KEY,
    "Nombre"           text,
    "TipoEstado"       text,
    "Estado"           boolean,
    "FechaRegistro"    timestamp,
    "IdUsuarioSistema" integer,
    "clase"            text,
    "EsFinal"          boolean NOT NULL DEFAULT false,
    "EsError"          boolean NOT NULL DEFAULT false
);

CREATE TABLE "Notificaciones" (
    "Id"        bigserial PRIMARY KEY,
    "ClientId"  integer NOT NULL,
    "Tipo"      text,
    "Titulo"    text NOT NULL DEFAULT '',
    "Mensaje"   text,
    "Link"      text,
    "Data"      text,
    "IsRead"    boolean NOT NULL DEFAULT false,
    "IsDeleted" boolean NOT NULL DEFAULT false,
    "CreatedAt" timestamp NOT NULL DEFAULT now(),
    "ReadAt"    timestamp,
    "Priority"  integer NOT NULL DEFAULT 0
);
CREATE INDEX "IX_Notificaciones_ClientId" ON "Notificaciones" ("ClientId");

CREATE TABLE "OrdenDispersion" (
    "Id"                    serial PRIMARY KEY,
    "IdCliente"             integer,
    "IdEstado"              integer NOT NULL,
    "Estado"                boolean,
    "FechaRegistro"         timestamp,
    "IdUsuarioSistema"      integer,
    "IdTransaccionMerchant" integer,
    "notificada_wh"         boolean DEFAULT false,
    "Referencia"            text
);
CREATE INDEX "IX_OrdenDispersion_IdCliente" ON "OrdenDispersion" ("IdCliente");

CREATE TABLE "UsuarioSistema" (
    "Id"                 serial PRIMARY KEY,
    "Nombre"             text,
    "Username"           text,
    "Password"           text,   -- MD5 hex as sent by the client; compared as stored
    "FechaUltimoIngreso" timestamp,
    "FechaCreacion"      timestamp,
    "Estado"             boolean,
    "TokenSession"       text,
    "IdCliente"          integer,
    "Perfil"             text
);

-- ---------------------------------------------------------------------------------------------
-- Views shared by the read functions (column order = the order the functions return)
-- ---------------------------------------------------------------------------------------------

-- Clients with balances from their active (Estado true) movements. Saldo is the signed sum,
-- TotalIngresos the sum of positive movements, TotalSalidas the magnitude (a positive number) of
-- the negative ones, so Saldo = TotalIngresos - TotalSalidas. A client without movements gets 0.
CREATE VIEW "VW_Clientes" AS
SELECT c."Id", c."Nombre", c."Identificacion", c."Estado", c."FechaRegistro", c."IdUsuarioSistema",
       COALESCE(m."Saldo", 0)::numeric         AS "Saldo",
       COALESCE(m."TotalIngresos", 0)::numeric AS "TotalIngresos",
       COALESCE(m."TotalSalidas", 0)::numeric  AS "TotalSalidas",
       c."Apodo", c."EmailNotificacion", c."CelularNotificacion", c."UrlNotificacion",
       c."idMerchant", c."idTerminal", c."idForm"
FROM "Clientes" c
LEFT JOIN (
    SELECT cm."IdCliente",
           SUM(cm."Valor")                                           AS "Saldo",
           SUM(CASE WHEN cm."Valor" > 0 THEN cm."Valor" ELSE 0 END)  AS "TotalIngresos",
           SUM(CASE WHEN cm."Valor" < 0 THEN -cm."Valor" ELSE 0 END) AS "TotalSalidas"
    FROM "ClientesMovimientos" cm
    WHERE cm."Estado" IS TRUE
    GROUP BY cm."IdCliente"
) m ON m."IdCliente" = c."Id";

-- The DatosSAPModel columns (everything but CausalInternaRechazo, which no plain read maps).
CREATE VIEW "VW_DatosSAP" AS
SELECT d."Id", d."IdOrdenDispersion", d."NumeroCuenta", d."TipoCuenta", d."BancoReceptor",
       d."TipoCuentaReceptor", d."NumeroCuentaReceptor", d."IdentificacionReceptor",
       d."NombreDestinatario", d."Descripcion", d."Valor", d."CorreoElectronico", d."IdEstado",
       d."Estado", d."FechaRegistro", d."IdUsuarioSistema", d."CausalRechazo", d."Observacion",
       d."IdConsultaLaft", d."Referencia", d."IdEstadoCumplimiento", d."DocTipoReceptor"
FROM "DatosSAP" d;

-- The DatosSAPLargeModel columns: the line plus its order's client, state, user, client and bank
-- names. Only lines whose order has a client (the mapper casts IdCliente without a null check).
-- The bank is the first one (lowest Id) whose Codigo equals BancoReceptor, so duplicated codes do
-- not duplicate lines. EstadoCumplimiento is the Nombre of the state IdEstadoCumplimiento names.
CREATE VIEW "VW_DatosSAPLarge" AS
SELECT d."Id", d."IdOrdenDispersion", d."NumeroCuenta", d."TipoCuenta", d."BancoReceptor",
       d."TipoCuentaReceptor", d."NumeroCuentaReceptor", d."IdentificacionReceptor",
       d."NombreDestinatario", d."Descripcion", d."Valor", d."CorreoElectronico", d."IdEstado",
       d."Estado", d."FechaRegistro", d."IdUsuarioSistema", d."CausalRechazo", d."Observacion",
       d."IdConsultaLaft", d."Referencia", d."IdEstadoCumplimiento", d."DocTipoReceptor",
       o."IdCliente"  AS "IdCliente",
       e."Nombre"     AS "NombreEstado",
       e."clase"      AS "ClaseEstado",
       u."Nombre"     AS "Usuario",
       c."Nombre"     AS "Cliente",
       b."Nombre"     AS "NombreBanco",
       ec."Nombre"    AS "EstadoCumplimiento"
FROM "DatosSAP" d
JOIN "OrdenDispersion" o ON o."Id" = d."IdOrdenDispersion" AND o."IdCliente" IS NOT NULL
LEFT JOIN "Clientes" c        ON c."Id" = o."IdCliente"
LEFT JOIN "Estados" e         ON e."Id" = d."IdEstado"
LEFT JOIN "Estados" ec        ON ec."Id" = d."IdEstadoCumplimiento"
LEFT JOIN "UsuarioSistema" u  ON u."Id" = d."IdUsuarioSistema"
LEFT JOIN LATERAL (
    SELECT bb."Nombre" FROM "Bancos" bb WHERE bb."Codigo" = d."BancoReceptor" ORDER BY bb."Id" LIMIT 1
) b ON true;

-- ---------------------------------------------------------------------------------------------
-- Bancos
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_Bancos"(
    "@Nombre" text DEFAULT NULL, "@Codigo" text DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "Bancos" ("Nombre", "Codigo", "Estado", "FechaRegistro")
    VALUES ("@Nombre", "@Codigo", "@Estado", COALESCE("@FechaRegistro", now()))
    RETURNING "Bancos"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_Bancos"(
    "@Id" integer DEFAULT NULL, "@Nombre" text DEFAULT NULL, "@Codigo" text DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Bancos" b
    SET "Nombre" = "@Nombre",
        "Codigo" = COALESCE("@Codigo", b."Codigo"),
        "Estado" = "@Estado",
        "FechaRegistro" = COALESCE("@FechaRegistro", b."FechaRegistro")
    WHERE b."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_BancosGetAll"()
RETURNS TABLE("Id" integer, "Nombre" text, "Codigo" text, "Estado" boolean, "FechaRegistro" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT b."Id", b."Nombre", b."Codigo", b."Estado", b."FechaRegistro" FROM "Bancos" b ORDER BY b."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_BancosGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Codigo" text, "Estado" boolean, "FechaRegistro" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT b."Id", b."Nombre", b."Codigo", b."Estado", b."FechaRegistro" FROM "Bancos" b WHERE b."Id" = "@Id";
$$;

-- Several banks may share a code; the mapper keeps the last row, so the lowest Id is returned last.
CREATE OR REPLACE FUNCTION "PA_SEL_BancosGetByCodigo"("@Codigo" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Codigo" text, "Estado" boolean, "FechaRegistro" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT b."Id", b."Nombre", b."Codigo", b."Estado", b."FechaRegistro"
    FROM "Bancos" b WHERE b."Codigo" = "@Codigo" ORDER BY b."Id" DESC;
$$;

-- ---------------------------------------------------------------------------------------------
-- Clientes
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_Clientes"(
    "@Nombre" text DEFAULT NULL, "@Identificacion" text DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL, "@IdUsuarioSistema" integer DEFAULT NULL,
    "@Apodo" text DEFAULT NULL, "@EmailNotificacion" text DEFAULT NULL,
    "@CelularNotificacion" text DEFAULT NULL, "@UrlNotificacion" text DEFAULT NULL,
    "@idMerchant" text DEFAULT NULL, "@idTerminal" text DEFAULT NULL, "@idForm" text DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "Clientes" ("Nombre", "Identificacion", "Estado", "FechaRegistro", "IdUsuarioSistema",
        "Apodo", "EmailNotificacion", "CelularNotificacion", "UrlNotificacion", "idMerchant",
        "idTerminal", "idForm")
    VALUES ("@Nombre", "@Identificacion", "@Estado", COALESCE("@FechaRegistro", now()),
        "@IdUsuarioSistema", "@Apodo", "@EmailNotificacion", "@CelularNotificacion",
        "@UrlNotificacion", "@idMerchant", "@idTerminal", "@idForm")
    RETURNING "Clientes"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_Clientes"(
    "@Id" integer DEFAULT NULL, "@Nombre" text DEFAULT NULL, "@Identificacion" text DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL,
    "@IdUsuarioSistema" integer DEFAULT NULL, "@Apodo" text DEFAULT NULL,
    "@EmailNotificacion" text DEFAULT NULL, "@CelularNotificacion" text DEFAULT NULL,
    "@UrlNotificacion" text DEFAULT NULL, "@idMerchant" text DEFAULT NULL,
    "@idTerminal" text DEFAULT NULL, "@idForm" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Clientes" c
    SET "Nombre" = "@Nombre", "Identificacion" = "@Identificacion", "Estado" = "@Estado",
        "FechaRegistro" = "@FechaRegistro", "IdUsuarioSistema" = "@IdUsuarioSistema",
        "Apodo" = "@Apodo", "EmailNotificacion" = "@EmailNotificacion",
        "CelularNotificacion" = "@CelularNotificacion", "UrlNotificacion" = "@UrlNotificacion",
        "idMerchant" = "@idMerchant", "idTerminal" = "@idTerminal", "idForm" = "@idForm"
    WHERE c."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ClientesGetAll"()
RETURNS TABLE("Id" integer, "Nombre" text, "Identificacion" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Saldo" numeric, "TotalIngresos" numeric,
    "TotalSalidas" numeric, "Apodo" text, "EmailNotificacion" text, "CelularNotificacion" text,
    "UrlNotificacion" text, "idMerchant" text, "idTerminal" text, "idForm" text)
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_Clientes" v ORDER BY v."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ClientesGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Identificacion" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Saldo" numeric, "TotalIngresos" numeric,
    "TotalSalidas" numeric, "Apodo" text, "EmailNotificacion" text, "CelularNotificacion" text,
    "UrlNotificacion" text, "idMerchant" text, "idTerminal" text, "idForm" text)
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_Clientes" v WHERE v."Id" = "@Id";
$$;

-- The client a system user belongs to (UsuarioSistema.IdCliente of user @IdUsuario).
CREATE OR REPLACE FUNCTION "PA_SEL_ClientesGetByIdUsuario"("@IdUsuario" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Identificacion" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Saldo" numeric, "TotalIngresos" numeric,
    "TotalSalidas" numeric, "Apodo" text, "EmailNotificacion" text, "CelularNotificacion" text,
    "UrlNotificacion" text, "idMerchant" text, "idTerminal" text, "idForm" text)
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_Clientes" v
    JOIN "UsuarioSistema" u ON u."IdCliente" = v."Id"
    WHERE u."Id" = "@IdUsuario";
$$;

-- ---------------------------------------------------------------------------------------------
-- ClientesMovimientos
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_ClientesMovimientos"(
    "@IdCliente" integer DEFAULT NULL, "@Valor" numeric DEFAULT NULL,
    "@FechaMovimiento" timestamp DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL, "@IdUsuarioSistema" integer DEFAULT NULL,
    "@Observacion" text DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "ClientesMovimientos" ("IdCliente", "Valor", "FechaMovimiento", "Estado",
        "FechaRegistro", "IdUsuarioSistema", "Observacion")
    VALUES ("@IdCliente", "@Valor", COALESCE("@FechaMovimiento", now()), "@Estado",
        COALESCE("@FechaRegistro", now()), "@IdUsuarioSistema", "@Observacion")
    RETURNING "ClientesMovimientos"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_ClientesMovimientos"(
    "@Id" integer DEFAULT NULL, "@IdCliente" integer DEFAULT NULL, "@Valor" numeric DEFAULT NULL,
    "@FechaMovimiento" timestamp DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL, "@IdUsuarioSistema" integer DEFAULT NULL,
    "@Observacion" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "ClientesMovimientos" m
    SET "IdCliente" = "@IdCliente", "Valor" = "@Valor", "FechaMovimiento" = "@FechaMovimiento",
        "Estado" = "@Estado", "FechaRegistro" = "@FechaRegistro",
        "IdUsuarioSistema" = "@IdUsuarioSistema", "Observacion" = "@Observacion"
    WHERE m."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ClientesMovimientosGetAll"()
RETURNS TABLE("Id" integer, "IdCliente" integer, "Valor" numeric, "FechaMovimiento" timestamp,
    "Estado" boolean, "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Observacion" text)
LANGUAGE sql STABLE AS $$
    SELECT m."Id", m."IdCliente", m."Valor", m."FechaMovimiento", m."Estado", m."FechaRegistro",
           m."IdUsuarioSistema", m."Observacion"
    FROM "ClientesMovimientos" m ORDER BY m."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ClientesMovimientosGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "Valor" numeric, "FechaMovimiento" timestamp,
    "Estado" boolean, "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Observacion" text)
LANGUAGE sql STABLE AS $$
    SELECT m."Id", m."IdCliente", m."Valor", m."FechaMovimiento", m."Estado", m."FechaRegistro",
           m."IdUsuarioSistema", m."Observacion"
    FROM "ClientesMovimientos" m WHERE m."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ClientesMovimientosGetAllByClientes"("@IdCliente" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "Valor" numeric, "FechaMovimiento" timestamp,
    "Estado" boolean, "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Observacion" text)
LANGUAGE sql STABLE AS $$
    SELECT m."Id", m."IdCliente", m."Valor", m."FechaMovimiento", m."Estado", m."FechaRegistro",
           m."IdUsuarioSistema", m."Observacion"
    FROM "ClientesMovimientos" m WHERE m."IdCliente" = "@IdCliente"
    ORDER BY m."FechaMovimiento", m."Id";
$$;

-- Movements of the client whose FechaMovimiento falls between the two days, both inclusive.
CREATE OR REPLACE FUNCTION "PA_SEL_ClientesMovimientosGetByClienteAndDates"(
    "@IdCliente" integer DEFAULT NULL, "@StartDate" text DEFAULT NULL, "@EndDate" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "Valor" numeric, "FechaMovimiento" timestamp,
    "Estado" boolean, "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "Observacion" text)
LANGUAGE sql STABLE AS $$
    SELECT m."Id", m."IdCliente", m."Valor", m."FechaMovimiento", m."Estado", m."FechaRegistro",
           m."IdUsuarioSistema", m."Observacion"
    FROM "ClientesMovimientos" m
    WHERE m."IdCliente" = "@IdCliente"
      AND (NULLIF(btrim("@StartDate"), '') IS NULL OR m."FechaMovimiento" >= NULLIF(btrim("@StartDate"), '')::date)
      AND (NULLIF(btrim("@EndDate"), '') IS NULL OR m."FechaMovimiento" < NULLIF(btrim("@EndDate"), '')::date + 1)
    ORDER BY m."FechaMovimiento", m."Id";
$$;

-- ---------------------------------------------------------------------------------------------
-- ConsumosOrdenes (key column "ID")
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_ConsumosOrdenes"(
    "@IdOrdenDispersion" integer DEFAULT NULL, "@ToUrl" text DEFAULT NULL,
    "@Request" text DEFAULT NULL, "@Response" text DEFAULT NULL,
    "@FechaConsumo" timestamp DEFAULT NULL)
RETURNS TABLE("ID" integer) LANGUAGE sql AS $$
    INSERT INTO "ConsumosOrdenes" ("IdOrdenDispersion", "ToUrl", "Request", "Response", "FechaConsumo")
    VALUES ("@IdOrdenDispersion", "@ToUrl", "@Request", "@Response", COALESCE("@FechaConsumo", now()))
    RETURNING "ConsumosOrdenes"."ID";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_ConsumosOrdenes"(
    "@ID" integer DEFAULT NULL, "@IdOrdenDispersion" integer DEFAULT NULL,
    "@ToUrl" text DEFAULT NULL, "@Request" text DEFAULT NULL, "@Response" text DEFAULT NULL,
    "@FechaConsumo" timestamp DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "ConsumosOrdenes" co
    SET "IdOrdenDispersion" = COALESCE("@IdOrdenDispersion", co."IdOrdenDispersion"),
        "ToUrl" = "@ToUrl", "Request" = "@Request", "Response" = "@Response",
        "FechaConsumo" = COALESCE("@FechaConsumo", co."FechaConsumo")
    WHERE co."ID" = "@ID";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ConsumosOrdenesGetAll"()
RETURNS TABLE("ID" integer, "IdOrdenDispersion" integer, "ToUrl" text, "Request" text,
    "Response" text, "FechaConsumo" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT co."ID", co."IdOrdenDispersion", co."ToUrl", co."Request", co."Response", co."FechaConsumo"
    FROM "ConsumosOrdenes" co ORDER BY co."ID";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ConsumosOrdenesGetById"("@ID" integer DEFAULT NULL)
RETURNS TABLE("ID" integer, "IdOrdenDispersion" integer, "ToUrl" text, "Request" text,
    "Response" text, "FechaConsumo" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT co."ID", co."IdOrdenDispersion", co."ToUrl", co."Request", co."Response", co."FechaConsumo"
    FROM "ConsumosOrdenes" co WHERE co."ID" = "@ID";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_ConsumosOrdenesGetAllByOrdenDispersion"("@IdOrdenDispersion" integer DEFAULT NULL)
RETURNS TABLE("ID" integer, "IdOrdenDispersion" integer, "ToUrl" text, "Request" text,
    "Response" text, "FechaConsumo" timestamp)
LANGUAGE sql STABLE AS $$
    SELECT co."ID", co."IdOrdenDispersion", co."ToUrl", co."Request", co."Response", co."FechaConsumo"
    FROM "ConsumosOrdenes" co WHERE co."IdOrdenDispersion" = "@IdOrdenDispersion"
    ORDER BY co."FechaConsumo", co."ID";
$$;

-- ---------------------------------------------------------------------------------------------
-- DatosSAP: writes
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_DatosSAP"(
    "@IdOrdenDispersion" integer DEFAULT NULL, "@NumeroCuenta" text DEFAULT NULL,
    "@TipoCuenta" text DEFAULT NULL, "@BancoReceptor" text DEFAULT NULL,
    "@TipoCuentaReceptor" text DEFAULT NULL, "@NumeroCuentaReceptor" text DEFAULT NULL,
    "@IdentificacionReceptor" text DEFAULT NULL, "@NombreDestinatario" text DEFAULT NULL,
    "@Descripcion" text DEFAULT NULL, "@Valor" text DEFAULT NULL,
    "@CorreoElectronico" text DEFAULT NULL, "@IdEstado" integer DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL,
    "@IdUsuarioSistema" integer DEFAULT NULL, "@CausalRechazo" text DEFAULT NULL,
    "@Observacion" text DEFAULT NULL, "@IdConsultaLaft" integer DEFAULT NULL,
    "@Referencia" text DEFAULT NULL, "@IdEstadoCumplimiento" integer DEFAULT NULL,
    "@DocTipoReceptor" text DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "DatosSAP" ("IdOrdenDispersion", "NumeroCuenta", "TipoCuenta", "BancoReceptor",
        "TipoCuentaReceptor", "NumeroCuentaReceptor", "IdentificacionReceptor", "NombreDestinatario",
        "Descripcion", "Valor", "CorreoElectronico", "IdEstado", "Estado", "FechaRegistro",
        "IdUsuarioSistema", "CausalRechazo", "Observacion", "IdConsultaLaft", "Referencia",
        "IdEstadoCumplimiento", "DocTipoReceptor")
    VALUES ("@IdOrdenDispersion", "@NumeroCuenta", "@TipoCuenta", "@BancoReceptor",
        "@TipoCuentaReceptor", "@NumeroCuentaReceptor", "@IdentificacionReceptor",
        "@NombreDestinatario", "@Descripcion", "@Valor", "@CorreoElectronico", "@IdEstado",
        "@Estado", COALESCE("@FechaRegistro", now()), "@IdUsuarioSistema", "@CausalRechazo",
        "@Observacion", "@IdConsultaLaft", "@Referencia", "@IdEstadoCumplimiento",
        "@DocTipoReceptor")
    RETURNING "DatosSAP"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_DatosSAP"(
    "@Id" integer DEFAULT NULL, "@IdOrdenDispersion" integer DEFAULT NULL,
    "@NumeroCuenta" text DEFAULT NULL, "@TipoCuenta" text DEFAULT NULL,
    "@BancoReceptor" text DEFAULT NULL, "@TipoCuentaReceptor" text DEFAULT NULL,
    "@NumeroCuentaReceptor" text DEFAULT NULL, "@IdentificacionReceptor" text DEFAULT NULL,
    "@NombreDestinatario" text DEFAULT NULL, "@Descripcion" text DEFAULT NULL,
    "@Valor" text DEFAULT NULL, "@CorreoElectronico" text DEFAULT NULL,
    "@IdEstado" integer DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL, "@IdUsuarioSistema" integer DEFAULT NULL,
    "@CausalRechazo" text DEFAULT NULL, "@Observacion" text DEFAULT NULL,
    "@IdConsultaLaft" integer DEFAULT NULL, "@Referencia" text DEFAULT NULL,
    "@IdEstadoCumplimiento" integer DEFAULT NULL, "@DocTipoReceptor" text DEFAULT NULL,
    "@CausalInternaRechazo" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "DatosSAP" d
    SET "IdOrdenDispersion" = COALESCE("@IdOrdenDispersion", d."IdOrdenDispersion"),
        "NumeroCuenta" = "@NumeroCuenta", "TipoCuenta" = "@TipoCuenta",
        "BancoReceptor" = "@BancoReceptor", "TipoCuentaReceptor" = "@TipoCuentaReceptor",
        "NumeroCuentaReceptor" = "@NumeroCuentaReceptor",
        "IdentificacionReceptor" = "@IdentificacionReceptor",
        "NombreDestinatario" = "@NombreDestinatario", "Descripcion" = "@Descripcion",
        "Valor" = "@Valor", "CorreoElectronico" = "@CorreoElectronico",
        "IdEstado" = COALESCE("@IdEstado", d."IdEstado"), "Estado" = "@Estado",
        "FechaRegistro" = "@FechaRegistro", "IdUsuarioSistema" = "@IdUsuarioSistema",
        "CausalRechazo" = "@CausalRechazo", "Observacion" = "@Observacion",
        "IdConsultaLaft" = "@IdConsultaLaft", "Referencia" = "@Referencia",
        "IdEstadoCumplimiento" = "@IdEstadoCumplimiento", "DocTipoReceptor" = "@DocTipoReceptor",
        "CausalInternaRechazo" = "@CausalInternaRechazo"
    WHERE d."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_DEL_DatosSAPById"("@Id" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM "DatosSAP" d WHERE d."Id" = "@Id";
$$;

-- ---------------------------------------------------------------------------------------------
-- DatosSAP: DatosSAPModel reads (22 columns)
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAll"()
RETURNS TABLE("Id" integer, "IdOrdenDispersion" integer, "NumeroCuenta" text, "TipoCuenta" text,
    "BancoReceptor" text, "TipoCuentaReceptor" text, "NumeroCuentaReceptor" text,
    "IdentificacionReceptor" text, "NombreDestinatario" text, "Descripcion" text, "Valor" text,
    "CorreoElectronico" text, "IdEstado" integer, "Estado" boolean, "FechaRegistro" timestamp,
    "IdUsuarioSistema" integer, "CausalRechazo" text, "Observacion" text, "IdConsultaLaft" integer,
    "Referencia" text, "IdEstadoCumplimiento" integer, "DocTipoReceptor" text)
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v ORDER BY v."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetById"("@Id" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v WHERE v."Id" = "@Id";
$$;

-- A line with this Referencia among the lines of the client's orders (used to reject duplicates).
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetByReferencia"(
    "@Referencia" text DEFAULT NULL, "@IdCliente" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v
    JOIN "OrdenDispersion" o ON o."Id" = v."IdOrdenDispersion"
    WHERE v."Referencia" = "@Referencia" AND o."IdCliente" = "@IdCliente"
    ORDER BY v."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAllByOrdenDispersion"("@IdOrdenDispersion" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v WHERE v."IdOrdenDispersion" = "@IdOrdenDispersion" ORDER BY v."Id";
$$;

-- Lines of the order whose state's EsFinal equals @EsFinal (a state missing from Estados counts as
-- not final). ValidarDatosOrden calls it with false to find the lines still in process.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAllByOrdenDispersionTipoEstado"(
    "@IdOrdenDispersion" integer DEFAULT NULL, "@EsFinal" boolean DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v
    LEFT JOIN "Estados" e ON e."Id" = v."IdEstado"
    WHERE v."IdOrdenDispersion" = "@IdOrdenDispersion"
      AND ("@EsFinal" IS NULL OR COALESCE(e."EsFinal", false) = "@EsFinal")
    ORDER BY v."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAllByEstados"("@IdEstado" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v WHERE v."IdEstado" = "@IdEstado" ORDER BY v."Id";
$$;

-- Lines registered (FechaRegistro) between the two days, both inclusive; a NULL day is no bound.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetByDateRange"(
    "@FechaInicial" text DEFAULT NULL, "@FechaFinal" text DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v
    WHERE (NULLIF(btrim("@FechaInicial"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaInicial"), '')::date)
      AND (NULLIF(btrim("@FechaFinal"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFinal"), '')::date + 1)
    ORDER BY v."Id";
$$;

-- Lines whose state has the given EsFinal and EsError, registered within the optional days.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAllByTypeEstado"(
    "@EsFinal" boolean DEFAULT NULL, "@EsError" boolean DEFAULT NULL,
    "@FechaInicial" text DEFAULT NULL, "@FechaFinal" text DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v
    LEFT JOIN "Estados" e ON e."Id" = v."IdEstado"
    WHERE ("@EsFinal" IS NULL OR COALESCE(e."EsFinal", false) = "@EsFinal")
      AND ("@EsError" IS NULL OR COALESCE(e."EsError", false) = "@EsError")
      AND (NULLIF(btrim("@FechaInicial"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaInicial"), '')::date)
      AND (NULLIF(btrim("@FechaFinal"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFinal"), '')::date + 1)
    ORDER BY v."Id";
$$;

-- Lines of the order paid to the person with this document (IdentificacionReceptor); used when
-- reading the bank's answer file.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetAllByOrdenDocumento"(
    "@IdOrdenDispersion" integer DEFAULT NULL, "@Documento" text DEFAULT NULL)
RETURNS SETOF "VW_DatosSAP"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAP" v
    WHERE v."IdOrdenDispersion" = "@IdOrdenDispersion"
      AND btrim(v."IdentificacionReceptor") = btrim("@Documento")
    ORDER BY v."Id";
$$;

-- ---------------------------------------------------------------------------------------------
-- DatosSAP: counts
-- ---------------------------------------------------------------------------------------------

-- One row per day (midnight timestamp) with the number of lines the client's orders registered on
-- that day, from the start of the same day one month ago on. A NULL client means all clients.
CREATE OR REPLACE FUNCTION "PA_SEL_Count_DatosSapLastMonth"("@IdCliente" integer DEFAULT NULL)
RETURNS TABLE("Date" timestamp, "TransactionCount" integer)
LANGUAGE sql STABLE AS $$
    SELECT date_trunc('day', d."FechaRegistro")::timestamp AS "Date", count(*)::integer AS "TransactionCount"
    FROM "DatosSAP" d
    JOIN "OrdenDispersion" o ON o."Id" = d."IdOrdenDispersion"
    WHERE ("@IdCliente" IS NULL OR o."IdCliente" = "@IdCliente")
      AND d."FechaRegistro" >= (current_date - interval '1 month')
    GROUP BY 1
    ORDER BY 1;
$$;

-- ---------------------------------------------------------------------------------------------
-- DatosSAP: DatosSAPLargeModel reads (29 columns)
-- ---------------------------------------------------------------------------------------------

-- Joined lines registered between the two days (inclusive). When @IsClient is false every client
-- is included; otherwise (true or not given) a non-NULL @IdCliente restricts to that client.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPCustomQuery"(
    "@FechaInicio" text DEFAULT NULL, "@FechaFin" text DEFAULT NULL,
    "@IdCliente" integer DEFAULT NULL, "@IsClient" boolean DEFAULT NULL)
RETURNS SETOF "VW_DatosSAPLarge"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAPLarge" v
    WHERE (NULLIF(btrim("@FechaInicio"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaInicio"), '')::date)
      AND (NULLIF(btrim("@FechaFin"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFin"), '')::date + 1)
      AND ("@IsClient" IS FALSE OR "@IdCliente" IS NULL OR v."IdCliente" = "@IdCliente")
    ORDER BY v."FechaRegistro" DESC, v."Id" DESC;
$$;

-- Joined lines whose state has the given EsFinal/EsError, registered between the two days
-- (inclusive), for one client or, with a NULL @IdCliente, for all.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPGetByTypeStatusAndClient"(
    "@EsFinal" boolean DEFAULT NULL, "@EsError" boolean DEFAULT NULL,
    "@FechaInicio" text DEFAULT NULL, "@FechaFin" text DEFAULT NULL,
    "@IdCliente" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAPLarge"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAPLarge" v
    LEFT JOIN "Estados" e ON e."Id" = v."IdEstado"
    WHERE ("@EsFinal" IS NULL OR COALESCE(e."EsFinal", false) = "@EsFinal")
      AND ("@EsError" IS NULL OR COALESCE(e."EsError", false) = "@EsError")
      AND (NULLIF(btrim("@FechaInicio"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaInicio"), '')::date)
      AND (NULLIF(btrim("@FechaFin"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFin"), '')::date + 1)
      AND ("@IdCliente" IS NULL OR v."IdCliente" = "@IdCliente")
    ORDER BY v."FechaRegistro" DESC, v."Id" DESC;
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPCustomByStatus"("@IdEstado" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAPLarge"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAPLarge" v WHERE v."IdEstado" = "@IdEstado"
    ORDER BY v."FechaRegistro" DESC, v."Id" DESC;
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPCustomByStatusCompliance"("@IdEstadoCumplimiento" integer DEFAULT NULL)
RETURNS SETOF "VW_DatosSAPLarge"
LANGUAGE sql STABLE AS $$
    SELECT v.* FROM "VW_DatosSAPLarge" v WHERE v."IdEstadoCumplimiento" = "@IdEstadoCumplimiento"
    ORDER BY v."FechaRegistro" DESC, v."Id" DESC;
$$;

-- Compliance search; every filter is optional (NULL = no filter):
--   @IdEstadoCumplimiento  exact compliance state
--   @FechaIni / @FechaFin  registration days, inclusive
--   @IdCliente             the order's client
--   @TipoDoc               DocTipoReceptor, exact (case-insensitive)
--   @NumDocumento          IdentificacionReceptor, exact (trimmed)
--   @Nombres               part of NombreDestinatario (case-insensitive)
-- With @Contar = 'S' it returns a single row whose only meaningful column is "Cantidad" (the number
-- of matching lines); otherwise the matching lines with "Cantidad" NULL. One result shape serves
-- both calls because a PostgreSQL function has a fixed row type.
CREATE OR REPLACE FUNCTION "PA_SEL_DatosSAPCustomForCompliance"(
    "@IdEstadoCumplimiento" integer DEFAULT NULL, "@FechaIni" text DEFAULT NULL,
    "@FechaFin" text DEFAULT NULL, "@IdCliente" integer DEFAULT NULL,
    "@TipoDoc" text DEFAULT NULL, "@NumDocumento" text DEFAULT NULL,
    "@Nombres" text DEFAULT NULL, "@Contar" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdOrdenDispersion" integer, "NumeroCuenta" text, "TipoCuenta" text,
    "BancoReceptor" text, "TipoCuentaReceptor" text, "NumeroCuentaReceptor" text,
    "IdentificacionReceptor" text, "NombreDestinatario" text, "Descripcion" text, "Valor" text,
    "CorreoElectronico" text, "IdEstado" integer, "Estado" boolean, "FechaRegistro" timestamp,
    "IdUsuarioSistema" integer, "CausalRechazo" text, "Observacion" text, "IdConsultaLaft" integer,
    "Referencia" text, "IdEstadoCumplimiento" integer, "DocTipoReceptor" text,
    "IdCliente" integer, "NombreEstado" text, "ClaseEstado" text, "Usuario" text, "Cliente" text,
    "NombreBanco" text, "EstadoCumplimiento" text, "CausalInternaRechazo" text, "Cantidad" integer)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    IF upper(btrim(COALESCE("@Contar", ''))) = 'S' THEN
        RETURN QUERY
        SELECT NULL::integer, NULL::integer, NULL::text, NULL::text, NULL::text, NULL::text,
               NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text,
               NULL::integer, NULL::boolean, NULL::timestamp, NULL::integer, NULL::text, NULL::text,
               NULL::integer, NULL::text, NULL::integer, NULL::text, NULL::integer, NULL::text,
               NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text,
               count(*)::integer
        FROM "VW_DatosSAPLarge" v
        JOIN "DatosSAP" d ON d."Id" = v."Id"
        WHERE ("@IdEstadoCumplimiento" IS NULL OR v."IdEstadoCumplimiento" = "@IdEstadoCumplimiento")
          AND (NULLIF(btrim("@FechaIni"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaIni"), '')::date)
          AND (NULLIF(btrim("@FechaFin"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFin"), '')::date + 1)
          AND ("@IdCliente" IS NULL OR v."IdCliente" = "@IdCliente")
          AND (NULLIF(btrim("@TipoDoc"), '') IS NULL OR lower(btrim(v."DocTipoReceptor")) = lower(btrim("@TipoDoc")))
          AND (NULLIF(btrim("@NumDocumento"), '') IS NULL OR btrim(v."IdentificacionReceptor") = btrim("@NumDocumento"))
          AND (NULLIF(btrim("@Nombres"), '') IS NULL OR v."NombreDestinatario" ILIKE '%' || btrim("@Nombres") || '%');
    ELSE
        RETURN QUERY
        SELECT v."Id", v."IdOrdenDispersion", v."NumeroCuenta", v."TipoCuenta", v."BancoReceptor",
               v."TipoCuentaReceptor", v."NumeroCuentaReceptor", v."IdentificacionReceptor",
               v."NombreDestinatario", v."Descripcion", v."Valor", v."CorreoElectronico",
               v."IdEstado", v."Estado", v."FechaRegistro", v."IdUsuarioSistema",
               v."CausalRechazo", v."Observacion", v."IdConsultaLaft", v."Referencia",
               v."IdEstadoCumplimiento", v."DocTipoReceptor", v."IdCliente", v."NombreEstado",
               v."ClaseEstado", v."Usuario", v."Cliente", v."NombreBanco", v."EstadoCumplimiento",
               d."CausalInternaRechazo", NULL::integer
        FROM "VW_DatosSAPLarge" v
        JOIN "DatosSAP" d ON d."Id" = v."Id"
        WHERE ("@IdEstadoCumplimiento" IS NULL OR v."IdEstadoCumplimiento" = "@IdEstadoCumplimiento")
          AND (NULLIF(btrim("@FechaIni"), '') IS NULL OR v."FechaRegistro" >= NULLIF(btrim("@FechaIni"), '')::date)
          AND (NULLIF(btrim("@FechaFin"), '') IS NULL OR v."FechaRegistro" < NULLIF(btrim("@FechaFin"), '')::date + 1)
          AND ("@IdCliente" IS NULL OR v."IdCliente" = "@IdCliente")
          AND (NULLIF(btrim("@TipoDoc"), '') IS NULL OR lower(btrim(v."DocTipoReceptor")) = lower(btrim("@TipoDoc")))
          AND (NULLIF(btrim("@NumDocumento"), '') IS NULL OR btrim(v."IdentificacionReceptor") = btrim("@NumDocumento"))
          AND (NULLIF(btrim("@Nombres"), '') IS NULL OR v."NombreDestinatario" ILIKE '%' || btrim("@Nombres") || '%')
        ORDER BY v."FechaRegistro" DESC, v."Id" DESC;
    END IF;
END;
$$;

-- ---------------------------------------------------------------------------------------------
-- Estados
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_Estados"(
    "@Nombre" text DEFAULT NULL, "@TipoEstado" text DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@FechaRegistro" timestamp DEFAULT NULL, "@IdUsuarioSistema" integer DEFAULT NULL,
    "@clase" text DEFAULT NULL, "@EsFinal" boolean DEFAULT NULL, "@EsError" boolean DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "Estados" ("Nombre", "TipoEstado", "Estado", "FechaRegistro", "IdUsuarioSistema",
        "clase", "EsFinal", "EsError")
    VALUES ("@Nombre", "@TipoEstado", "@Estado", "@FechaRegistro", "@IdUsuarioSistema", "@clase",
        COALESCE("@EsFinal", false), COALESCE("@EsError", false))
    RETURNING "Estados"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_Estados"(
    "@Id" integer DEFAULT NULL, "@Nombre" text DEFAULT NULL, "@TipoEstado" text DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL,
    "@IdUsuarioSistema" integer DEFAULT NULL, "@clase" text DEFAULT NULL,
    "@EsFinal" boolean DEFAULT NULL, "@EsError" boolean DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Estados" e
    SET "Nombre" = "@Nombre", "TipoEstado" = "@TipoEstado", "Estado" = "@Estado",
        "FechaRegistro" = "@FechaRegistro", "IdUsuarioSistema" = "@IdUsuarioSistema",
        "clase" = "@clase",
        "EsFinal" = COALESCE("@EsFinal", e."EsFinal"), "EsError" = COALESCE("@EsError", e."EsError")
    WHERE e."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_EstadosGetAll"()
RETURNS TABLE("Id" integer, "Nombre" text, "TipoEstado" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "clase" text, "EsFinal" boolean,
    "EsError" boolean)
LANGUAGE sql STABLE AS $$
    SELECT e."Id", e."Nombre", e."TipoEstado", e."Estado", e."FechaRegistro", e."IdUsuarioSistema",
           e."clase", e."EsFinal", e."EsError"
    FROM "Estados" e ORDER BY e."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_EstadosGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "TipoEstado" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "clase" text, "EsFinal" boolean,
    "EsError" boolean)
LANGUAGE sql STABLE AS $$
    SELECT e."Id", e."Nombre", e."TipoEstado", e."Estado", e."FechaRegistro", e."IdUsuarioSistema",
           e."clase", e."EsFinal", e."EsError"
    FROM "Estados" e WHERE e."Id" = "@Id";
$$;

-- States of one TipoEstado ('Registro' for lines, 'Dispersion' for orders), ignoring case.
CREATE OR REPLACE FUNCTION "PA_SEL_EstadosGetByTipo"("@Tipo" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "TipoEstado" text, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "clase" text, "EsFinal" boolean,
    "EsError" boolean)
LANGUAGE sql STABLE AS $$
    SELECT e."Id", e."Nombre", e."TipoEstado", e."Estado", e."FechaRegistro", e."IdUsuarioSistema",
           e."clase", e."EsFinal", e."EsError"
    FROM "Estados" e WHERE lower(e."TipoEstado") = lower("@Tipo") ORDER BY e."Id";
$$;

-- ---------------------------------------------------------------------------------------------
-- Notificaciones (Id is bigint)
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_Notificaciones"(
    "@ClientId" integer DEFAULT NULL, "@Tipo" text DEFAULT NULL, "@Titulo" text DEFAULT NULL,
    "@Mensaje" text DEFAULT NULL, "@Link" text DEFAULT NULL, "@Data" text DEFAULT NULL,
    "@Priority" integer DEFAULT NULL)
RETURNS TABLE("Id" bigint) LANGUAGE sql AS $$
    INSERT INTO "Notificaciones" ("ClientId", "Tipo", "Titulo", "Mensaje", "Link", "Data",
        "IsRead", "IsDeleted", "CreatedAt", "ReadAt", "Priority")
    VALUES ("@ClientId", "@Tipo", COALESCE("@Titulo", ''), "@Mensaje", "@Link", "@Data",
        false, false, now(), NULL, COALESCE("@Priority", 0))
    RETURNING "Notificaciones"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_Notificaciones"(
    "@Id" bigint DEFAULT NULL, "@ClientId" integer DEFAULT NULL, "@Tipo" text DEFAULT NULL,
    "@Titulo" text DEFAULT NULL, "@Mensaje" text DEFAULT NULL, "@Link" text DEFAULT NULL,
    "@Data" text DEFAULT NULL, "@IsRead" boolean DEFAULT NULL, "@IsDeleted" boolean DEFAULT NULL,
    "@CreatedAt" timestamp DEFAULT NULL, "@ReadAt" timestamp DEFAULT NULL,
    "@Priority" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Notificaciones" n
    SET "ClientId" = COALESCE("@ClientId", n."ClientId"), "Tipo" = "@Tipo",
        "Titulo" = COALESCE("@Titulo", n."Titulo"), "Mensaje" = "@Mensaje", "Link" = "@Link",
        "Data" = "@Data", "IsRead" = COALESCE("@IsRead", n."IsRead"),
        "IsDeleted" = COALESCE("@IsDeleted", n."IsDeleted"),
        "CreatedAt" = COALESCE("@CreatedAt", n."CreatedAt"), "ReadAt" = "@ReadAt",
        "Priority" = COALESCE("@Priority", n."Priority")
    WHERE n."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_NotificacionesGetAll"()
RETURNS TABLE("Id" bigint, "ClientId" integer, "Tipo" text, "Titulo" text, "Mensaje" text,
    "Link" text, "Data" text, "IsRead" boolean, "IsDeleted" boolean, "CreatedAt" timestamp,
    "ReadAt" timestamp, "Priority" integer)
LANGUAGE sql STABLE AS $$
    SELECT n."Id", n."ClientId", n."Tipo", n."Titulo", n."Mensaje", n."Link", n."Data", n."IsRead",
           n."IsDeleted", n."CreatedAt", n."ReadAt", n."Priority"
    FROM "Notificaciones" n ORDER BY n."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_NotificacionesGetById"("@Id" bigint DEFAULT NULL)
RETURNS TABLE("Id" bigint, "ClientId" integer, "Tipo" text, "Titulo" text, "Mensaje" text,
    "Link" text, "Data" text, "IsRead" boolean, "IsDeleted" boolean, "CreatedAt" timestamp,
    "ReadAt" timestamp, "Priority" integer)
LANGUAGE sql STABLE AS $$
    SELECT n."Id", n."ClientId", n."Tipo", n."Titulo", n."Mensaje", n."Link", n."Data", n."IsRead",
           n."IsDeleted", n."CreatedAt", n."ReadAt", n."Priority"
    FROM "Notificaciones" n WHERE n."Id" = "@Id";
$$;

-- The client's notifications that are not deleted, newest first.
CREATE OR REPLACE FUNCTION "PA_SEL_NotificacionesGetAllByClientes"("@ClientId" integer DEFAULT NULL)
RETURNS TABLE("Id" bigint, "ClientId" integer, "Tipo" text, "Titulo" text, "Mensaje" text,
    "Link" text, "Data" text, "IsRead" boolean, "IsDeleted" boolean, "CreatedAt" timestamp,
    "ReadAt" timestamp, "Priority" integer)
LANGUAGE sql STABLE AS $$
    SELECT n."Id", n."ClientId", n."Tipo", n."Titulo", n."Mensaje", n."Link", n."Data", n."IsRead",
           n."IsDeleted", n."CreatedAt", n."ReadAt", n."Priority"
    FROM "Notificaciones" n
    WHERE n."ClientId" = "@ClientId" AND NOT n."IsDeleted"
    ORDER BY n."CreatedAt" DESC, n."Id" DESC;
$$;

-- @UserId is the client id (NotificacionesBusiness passes the ClientId under this name).
CREATE OR REPLACE FUNCTION "GetUnreadCount"("@UserId" integer DEFAULT NULL)
RETURNS TABLE("UnreadCount" integer)
LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM "Notificaciones" n
    WHERE n."ClientId" = "@UserId" AND NOT n."IsRead" AND NOT n."IsDeleted";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_Notificaciones_ReadById"("@Id" bigint DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Notificaciones" n
    SET "IsRead" = true, "ReadAt" = COALESCE(n."ReadAt", now())
    WHERE n."Id" = "@Id";
$$;

-- Marks the client's unread, undeleted notifications read (the ones GetUnreadCount counts).
-- The mapper sends the parameter as "@Clientid".
CREATE OR REPLACE FUNCTION "PA_UPD_NotificacionesReadAllByCliente"("@Clientid" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "Notificaciones" n
    SET "IsRead" = true, "ReadAt" = COALESCE(n."ReadAt", now())
    WHERE n."ClientId" = "@Clientid" AND NOT n."IsRead" AND NOT n."IsDeleted";
$$;

-- ---------------------------------------------------------------------------------------------
-- OrdenDispersion (flag column "notificada_wh", parameter "@notificada_wh")
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_OrdenDispersion"(
    "@IdCliente" integer DEFAULT NULL, "@IdEstado" integer DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL,
    "@IdUsuarioSistema" integer DEFAULT NULL, "@IdTransaccionMerchant" integer DEFAULT NULL,
    "@notificada_wh" boolean DEFAULT NULL, "@Referencia" text DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "OrdenDispersion" ("IdCliente", "IdEstado", "Estado", "FechaRegistro",
        "IdUsuarioSistema", "IdTransaccionMerchant", "notificada_wh", "Referencia")
    VALUES ("@IdCliente", COALESCE("@IdEstado", 10), "@Estado", COALESCE("@FechaRegistro", now()),
        "@IdUsuarioSistema", "@IdTransaccionMerchant", COALESCE("@notificada_wh", false),
        "@Referencia")
    RETURNING "OrdenDispersion"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_OrdenDispersion"(
    "@Id" integer DEFAULT NULL, "@IdCliente" integer DEFAULT NULL, "@IdEstado" integer DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@FechaRegistro" timestamp DEFAULT NULL,
    "@IdUsuarioSistema" integer DEFAULT NULL, "@IdTransaccionMerchant" integer DEFAULT NULL,
    "@notificada_wh" boolean DEFAULT NULL, "@Referencia" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "OrdenDispersion" o
    SET "IdCliente" = "@IdCliente", "IdEstado" = COALESCE("@IdEstado", o."IdEstado"),
        "Estado" = "@Estado", "FechaRegistro" = "@FechaRegistro",
        "IdUsuarioSistema" = "@IdUsuarioSistema", "IdTransaccionMerchant" = "@IdTransaccionMerchant",
        "notificada_wh" = "@notificada_wh", "Referencia" = "@Referencia"
    WHERE o."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetAll"()
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o ORDER BY o."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o WHERE o."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetByReferencia"(
    "@Referencia" text DEFAULT NULL, "@IdCliente" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o
    WHERE o."Referencia" = "@Referencia" AND o."IdCliente" = "@IdCliente"
    ORDER BY o."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetByIdTransaccionMerchant"("@IdTransaccionMerchant" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o WHERE o."IdTransaccionMerchant" = "@IdTransaccionMerchant"
    ORDER BY o."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetAllByClientes"("@IdCliente" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o WHERE o."IdCliente" = "@IdCliente" ORDER BY o."Id" DESC;
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_OrdenDispersionGetAllByEstados"("@IdEstado" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "IdCliente" integer, "IdEstado" integer, "Estado" boolean,
    "FechaRegistro" timestamp, "IdUsuarioSistema" integer, "IdTransaccionMerchant" integer,
    "notificada_wh" boolean, "Referencia" text)
LANGUAGE sql STABLE AS $$
    SELECT o."Id", o."IdCliente", o."IdEstado", o."Estado", o."FechaRegistro", o."IdUsuarioSistema",
           o."IdTransaccionMerchant", o."notificada_wh", o."Referencia"
    FROM "OrdenDispersion" o WHERE o."IdEstado" = "@IdEstado" ORDER BY o."Id" DESC;
$$;

-- ---------------------------------------------------------------------------------------------
-- UsuarioSistema (token column "TokenSession", update parameter "@Token")
-- ---------------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION "PA_INS_UsuarioSistema"(
    "@Nombre" text DEFAULT NULL, "@Username" text DEFAULT NULL, "@Password" text DEFAULT NULL,
    "@FechaUltimoIngreso" timestamp DEFAULT NULL, "@FechaCreacion" timestamp DEFAULT NULL,
    "@Estado" boolean DEFAULT NULL, "@IdCliente" integer DEFAULT NULL, "@Perfil" text DEFAULT NULL)
RETURNS TABLE("Id" integer) LANGUAGE sql AS $$
    INSERT INTO "UsuarioSistema" ("Nombre", "Username", "Password", "FechaUltimoIngreso",
        "FechaCreacion", "Estado", "TokenSession", "IdCliente", "Perfil")
    VALUES ("@Nombre", "@Username", "@Password", "@FechaUltimoIngreso",
        COALESCE("@FechaCreacion", now()), "@Estado", NULL, "@IdCliente", "@Perfil")
    RETURNING "UsuarioSistema"."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_UPD_UsuarioSistema"(
    "@Id" integer DEFAULT NULL, "@Nombre" text DEFAULT NULL, "@Username" text DEFAULT NULL,
    "@Password" text DEFAULT NULL, "@FechaUltimoIngreso" timestamp DEFAULT NULL,
    "@FechaCreacion" timestamp DEFAULT NULL, "@Estado" boolean DEFAULT NULL,
    "@Token" text DEFAULT NULL, "@IdCliente" integer DEFAULT NULL, "@Perfil" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE "UsuarioSistema" u
    SET "Nombre" = "@Nombre", "Username" = "@Username", "Password" = "@Password",
        "FechaUltimoIngreso" = "@FechaUltimoIngreso", "FechaCreacion" = "@FechaCreacion",
        "Estado" = "@Estado", "TokenSession" = "@Token", "IdCliente" = "@IdCliente",
        "Perfil" = "@Perfil"
    WHERE u."Id" = "@Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetAll"()
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u ORDER BY u."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetAdmins"()
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u WHERE lower(u."Perfil") = 'administrador' ORDER BY u."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetByIdCliente"("@IdCliente" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u WHERE u."IdCliente" = "@IdCliente" ORDER BY u."Id";
$$;

CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetById"("@Id" integer DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u WHERE u."Id" = "@Id";
$$;

-- Username ignoring case (SQL Server's default collation is case-insensitive).
CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetByUsername"("@Usuario" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u WHERE lower(u."Username") = lower("@Usuario") ORDER BY u."Id";
$$;

-- Login: username ignoring case, password (the MD5 hex the client sends) compared with the stored
-- one ignoring case (hex digits only differ in case). Users with Estado false cannot log in.
CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetByUserAndPass"(
    "@Usuario" text DEFAULT NULL, "@Password" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u
    WHERE lower(u."Username") = lower("@Usuario")
      AND lower(u."Password") = lower("@Password")
      AND u."Estado" IS NOT FALSE
    ORDER BY u."Id";
$$;

-- The user whose stored session token equals the given one (exact match).
CREATE OR REPLACE FUNCTION "PA_SEL_UsuarioSistemaGetByToken"("@Token" text DEFAULT NULL)
RETURNS TABLE("Id" integer, "Nombre" text, "Username" text, "Password" text,
    "FechaUltimoIngreso" timestamp, "FechaCreacion" timestamp, "Estado" boolean,
    "TokenSession" text, "IdCliente" integer, "Perfil" text)
LANGUAGE sql STABLE AS $$
    SELECT u."Id", u."Nombre", u."Username", u."Password", u."FechaUltimoIngreso", u."FechaCreacion",
           u."Estado", u."TokenSession", u."IdCliente", u."Perfil"
    FROM "UsuarioSistema" u WHERE u."TokenSession" = "@Token" ORDER BY u."Id";
$$;

-- ---------------------------------------------------------------------------------------------
-- Seed rows
-- ---------------------------------------------------------------------------------------------

INSERT INTO "Estados" ("Id", "Nombre", "TipoEstado", "Estado", "FechaRegistro", "IdUsuarioSistema", "clase", "EsFinal", "EsError") VALUES
    ( 1, 'En revisión',           'Registro',   true, now(), NULL, NULL, false, false),
    ( 2, 'Banco invalido',        'Registro',   true, now(), NULL, NULL, true,  true ),
    ( 3, 'Aceptado',              'Registro',   true, now(), NULL, NULL, false, false),
    ( 4, 'Tipo cuenta invalido',  'Registro',   true, now(), NULL, NULL, true,  true ),
    ( 5, 'Error en la cuenta',    'Registro',   true, now(), NULL, NULL, true,  true ),
    ( 6, 'En Proceso',            'Registro',   true, now(), NULL, NULL, false, false),
    ( 7, 'Transacción Exitosa',   'Registro',   true, now(), NULL, NULL, true,  false),
    ( 8, 'Transacción Rechazada', 'Registro',   true, now(), NULL, NULL, true,  true ),
    ( 9, 'Pendiente',             'Dispersion', true, now(), NULL, NULL, false, false),
    (10, 'Abierta',               'Dispersion', true, now(), NULL, NULL, false, false),
    (11, 'Finalizada Vacia',      'Dispersion', true, now(), NULL, NULL, true,  false),
    (12, 'Procesada',             'Dispersion', true, now(), NULL, NULL, true,  false);
SELECT setval(pg_get_serial_sequence('"Estados"', 'Id'), 100, false);

INSERT INTO "UsuarioSistema" ("Id", "Nombre", "Username", "Password", "FechaUltimoIngreso", "FechaCreacion", "Estado", "TokenSession", "IdCliente", "Perfil") VALUES
    (1, 'Administrador', 'admin', md5('Admin123*'), NULL, now(), true, NULL, NULL, 'Administrador');
SELECT setval(pg_get_serial_sequence('"UsuarioSistema"', 'Id'), (SELECT max("Id") FROM "UsuarioSistema"));
