-- T-SQL script of this project: creates the tables and procedures the program uses for one company (run again for each company).
-- Variables (sqlcmd style): RUT (without DV, e.g. 10000001), DV (e.g. 9), RAZON (company name).
-- SQL Server: sqlcmd -S host -U sa -P pwd -i BaseDatos.sql -v RUT=10000001 DV=9 RAZON="EMPRESA UNO SPA"
-- Stand-in:   dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --data <folder> --catalog facturas --script src/BaseDatos.sql --var RUT=10000001 --var DV=9 --var "RAZON=EMPRESA UNO SPA"

IF DB_ID('facturas') IS NULL CREATE DATABASE facturas;
GO
USE facturas;
GO

-- Taxpayers (the SII's published list): contribuyentes1 first, contribuyentes2 as fallback.
IF OBJECT_ID('contribuyentes1') IS NULL
CREATE TABLE contribuyentes1 (
    [RUT] varchar(12) NOT NULL,
    [RAZON SOCIAL] varchar(200) NULL,
    [NUMERO RESOLUCION] int NULL,
    [FECHA RESOLUCION] date NULL,
    [MAIL INTERCAMBIO] varchar(200) NULL
);

IF OBJECT_ID('contribuyentes2') IS NULL
CREATE TABLE contribuyentes2 (
    [RUT] varchar(12) NOT NULL,
    [RAZON SOCIAL] varchar(200) NULL,
    [NUMERO RESOLUCION] int NULL,
    [FECHA RESOLUCION] date NULL,
    [MAIL INTERCAMBIO] varchar(200) NULL
);

IF NOT EXISTS (SELECT 1 FROM contribuyentes1 WHERE [RUT] = '$(RUT)-$(DV)')
INSERT INTO contribuyentes1 ([RUT], [RAZON SOCIAL], [NUMERO RESOLUCION], [FECHA RESOLUCION], [MAIL INTERCAMBIO])
VALUES ('$(RUT)-$(DV)', '$(RAZON)', 80, '2014-08-22', NULL);

-- Log lines of the program (MasterLog with enviarSQL).
IF OBJECT_ID('rentenorLogs') IS NULL
CREATE TABLE rentenorLogs (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    codigo varchar(10) NULL,
    mensaje varchar(max) NULL,
    fecha datetime NULL DEFAULT GETDATE()
);

-- Cycle flag of each instance (0 runs, 1 asks to stop, 2 stopped).
IF OBJECT_ID('rentenorStatus') IS NULL
CREATE TABLE rentenorStatus (
    instancia int NOT NULL PRIMARY KEY,
    ConsultasGeneralesDetener int NOT NULL DEFAULT 0,
    consultasGeneralesFecha datetime NULL
);

IF NOT EXISTS (SELECT 1 FROM rentenorStatus)
INSERT INTO rentenorStatus (instancia, ConsultasGeneralesDetener) VALUES (0, 0), (1, 0), (2, 0), (3, 0), (4, 0), (5, 0), (6, 0), (7, 0), (8, 0), (9, 0);

-- The company's own database server and sa password, each encrypted with SIMPLE_API's Encrypter (rows added when a company is set up).
IF OBJECT_ID('rentenorConf') IS NULL
CREATE TABLE rentenorConf (
    rut int NOT NULL PRIMARY KEY,
    identificador varchar(500) NULL,
    clave varchar(500) NULL
);

-- Sales documents of the company.
IF OBJECT_ID('xmlventas_$(RUT)') IS NULL
CREATE TABLE xmlventas_$(RUT) (
    tipo_sii int NOT NULL,
    numdoc int NOT NULL,
    fecha_emision date NULL,
    trackid varchar(20) NULL DEFAULT '-1',
    estado_sii int NULL DEFAULT 1,
    motivo_sii varchar(1000) NULL,
    dte_xml varbinary(max) NULL,
    dte_hash varchar(100) NULL,
    envioDTEID varchar(100) NULL,
    envio_cli int NULL DEFAULT 0,
    correo_cli varchar(500) NULL,
    envioDTEID_cliente varchar(100) NULL,
    nmbEnvioCliente varchar(200) NULL,
    envio_com int NULL DEFAULT 0,
    correo_com varchar(500) NULL,
    estado_acuse varchar(10) NULL,
    motivo_acuse varchar(500) NULL,
    fecha_recepcion_sii datetime NULL,
    PRIMARY KEY (tipo_sii, numdoc)
);

-- Purchase documents received by the company.
IF OBJECT_ID('xmlcompras_$(RUT)') IS NULL
CREATE TABLE xmlcompras_$(RUT) (
    numdoc int NOT NULL
);

-- Daily folio-consumption reports (RCOF).
IF OBJECT_ID('xmlrcof_$(RUT)') IS NULL
CREATE TABLE xmlrcof_$(RUT) (
    fecha_contable date NOT NULL,
    secuencia_envio int NOT NULL,
    trackid varchar(20) NULL DEFAULT '-1',
    estado_sii int NULL DEFAULT 0,
    motivo_sii varchar(1000) NULL,
    fecha_creacion datetime NULL,
    rcof_xml varbinary(max) NULL,
    nombre_archivo varchar(100) NULL,
    cant39 varchar(30) NULL,
    cant41 varchar(30) NULL,
    cant61 varchar(30) NULL,
    total39 int NULL,
    total41 int NULL,
    total61 int NULL,
    PRIMARY KEY (fecha_contable, secuencia_envio)
);
GO

-- The company's own database: its data, report formats and the procedures the PDF is made from.
IF DB_ID('PELDAREX_$(RUT)') IS NULL CREATE DATABASE PELDAREX_$(RUT);
GO
USE PELDAREX_$(RUT);
GO

IF OBJECT_ID('Registro') IS NULL
CREATE TABLE Registro (
    rut int NOT NULL PRIMARY KEY,
    razon_social varchar(200) NULL,
    giro varchar(200) NULL,
    direccion varchar(200) NULL,
    comuna varchar(100) NULL,
    telefono varchar(50) NULL
);

IF NOT EXISTS (SELECT 1 FROM Registro WHERE rut = $(RUT))
INSERT INTO Registro (rut, razon_social, giro, direccion, comuna, telefono)
VALUES ($(RUT), '$(RAZON)', 'Servicios informaticos', 'Avenida Principal 123', 'Santiago', '+56 2 2345 6789');

IF OBJECT_ID('VenDocumentos') IS NULL
CREATE TABLE VenDocumentos (
    tipo int NOT NULL,
    folio int NOT NULL,
    fecha date NULL,
    rut_cliente varchar(12) NULL,
    razon_cliente varchar(200) NULL,
    direccion_cliente varchar(200) NULL,
    neto int NULL,
    exento int NULL,
    iva int NULL,
    total int NULL,
    PRIMARY KEY (tipo, folio)
);

IF OBJECT_ID('VenDetalle') IS NULL
CREATE TABLE VenDetalle (
    tipo int NOT NULL,
    folio int NOT NULL,
    linea int NOT NULL,
    descripcion varchar(200) NULL,
    cantidad decimal(18,2) NULL,
    precio int NULL,
    monto int NULL,
    PRIMARY KEY (tipo, folio, linea)
);

IF OBJECT_ID('VenReferencias') IS NULL
CREATE TABLE VenReferencias (
    tipo int NOT NULL,
    folio int NOT NULL,
    tipo_ref int NULL,
    folio_ref int NULL,
    fecha_ref date NULL,
    razon varchar(100) NULL
);

IF OBJECT_ID('VenFormatos') IS NULL
CREATE TABLE VenFormatos (
    nombre_archivo varchar(100) NOT NULL PRIMARY KEY,
    archivo varbinary(max) NULL
);

IF NOT EXISTS (SELECT 1 FROM VenFormatos WHERE nombre_archivo = 'DocVen33-1')
INSERT INTO VenFormatos (nombre_archivo, archivo) VALUES ('DocVen33-1', CAST('<StiSerializer><Pages><Page>Factura Electronica</Page></Pages></StiSerializer>' AS varbinary(max)));
IF NOT EXISTS (SELECT 1 FROM VenFormatos WHERE nombre_archivo = 'DocVen34-1')
INSERT INTO VenFormatos (nombre_archivo, archivo) VALUES ('DocVen34-1', CAST('<StiSerializer><Pages><Page>Factura No Afecta o Exenta Electronica</Page></Pages></StiSerializer>' AS varbinary(max)));
IF NOT EXISTS (SELECT 1 FROM VenFormatos WHERE nombre_archivo = 'DocVen56-1')
INSERT INTO VenFormatos (nombre_archivo, archivo) VALUES ('DocVen56-1', CAST('<StiSerializer><Pages><Page>Nota de Debito Electronica</Page></Pages></StiSerializer>' AS varbinary(max)));
IF NOT EXISTS (SELECT 1 FROM VenFormatos WHERE nombre_archivo = 'DocVen61-1')
INSERT INTO VenFormatos (nombre_archivo, archivo) VALUES ('DocVen61-1', CAST('<StiSerializer><Pages><Page>Nota de Credito Electronica</Page></Pages></StiSerializer>' AS varbinary(max)));
GO

-- Company data for the report; called as text: sp_Registro_Sel 010000001
CREATE OR ALTER PROCEDURE sp_Registro_Sel @rut int
AS
BEGIN
    SELECT * FROM Registro WHERE rut = @rut;
END
GO

-- Document data for the report, four result sets; called as text: sp_VenPlantillaDocumentosWeb 33, 15
CREATE OR ALTER PROCEDURE sp_VenPlantillaDocumentosWeb @tipo int, @folio int
AS
BEGIN
    SELECT * FROM VenDocumentos WHERE tipo = @tipo AND folio = @folio;
    SELECT * FROM VenDetalle WHERE tipo = @tipo AND folio = @folio ORDER BY linea;
    SELECT rut_cliente, razon_cliente, direccion_cliente FROM VenDocumentos WHERE tipo = @tipo AND folio = @folio;
    SELECT * FROM VenReferencias WHERE tipo = @tipo AND folio = @folio;
END
GO
