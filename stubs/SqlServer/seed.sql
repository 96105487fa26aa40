-- SQL Server stand-in (stubs/): sample data of the installed product, run once when the stand-in
-- starts on an empty data folder. $(SERVERNAME) is the stand-in's own address (127.0.0.1,PORT).
-- Session database ESASession with two licensees: LICBASE, whose framework database (version 3.0.0.0)
-- keeps its companies in FW_Companies / FW_ApplicationsCompanies, and LICOLD, an older framework
-- (2.5.0.0) without companies. LICBASE's eSigip company database names its Ortems databases.
CREATE DATABASE ESASession
GO
USE ESASession;
CREATE TABLE FW_Licensors (Code nvarchar(20), Description nvarchar(100), DBSystemName nvarchar(128), ServerName nvarchar(128));
INSERT INTO FW_Licensors VALUES ('LICBASE', N'Licenziatario base S.p.A.', 'ESAFramework_LICBASE', '$(SERVERNAME)');
INSERT INTO FW_Licensors VALUES ('LICOLD', N'Licenziatario storico S.r.l.', 'ESAFramework_LICOLD', '$(SERVERNAME)');
GO
CREATE DATABASE ESAFramework_LICBASE
GO
USE ESAFramework_LICBASE;
CREATE TABLE FW_VERSION (version nvarchar(20), version_date datetime);
INSERT INTO FW_VERSION VALUES ('2.9.0.0', '2019-03-01');
INSERT INTO FW_VERSION VALUES ('3.0.0.0', '2021-06-15');
CREATE TABLE FW_Applications (Code nvarchar(20), Description nvarchar(100), DBName nvarchar(128), ApplicationType nvarchar(50), ECompanyCodeLink nvarchar(20));
INSERT INTO FW_Applications VALUES ('EFIS', N'eFiscali', '', 'eFiscali', '');
INSERT INTO FW_Applications VALUES ('SIGIP', N'eSigip', '', 'eSigip', '');
CREATE TABLE FW_Companies (Code nvarchar(20), Description nvarchar(100), DBName nvarchar(128), ECompanyCodeLink nvarchar(20));
INSERT INTO FW_Companies VALUES ('AZ01', N'Rossi Costruzioni S.p.A.', 'esa3', 'AZ01');
INSERT INTO FW_Companies VALUES ('AZ02', N'Bianchi Meccanica S.r.l.', 'SIGIP_AZ02', 'AZ02');
CREATE TABLE FW_ApplicationsCompanies (ApplicationCode nvarchar(20), CompanyCode nvarchar(20));
INSERT INTO FW_ApplicationsCompanies VALUES ('EFIS', 'AZ01');
INSERT INTO FW_ApplicationsCompanies VALUES ('SIGIP', 'AZ02');
GO
CREATE DATABASE ESAFramework_LICOLD
GO
USE ESAFramework_LICOLD;
CREATE TABLE FW_VERSION (version nvarchar(20), version_date datetime);
INSERT INTO FW_VERSION VALUES ('2.5.0.0', '2016-09-30');
CREATE TABLE FW_Applications (Code nvarchar(20), Description nvarchar(100), DBName nvarchar(128), ApplicationType nvarchar(50), ECompanyCodeLink nvarchar(20));
INSERT INTO FW_Applications VALUES ('EFIS', N'eFiscali Verdi Trasporti', 'esa_old', 'eFiscali', '');
CREATE TABLE FW_ApplicationsCompanies (ApplicationCode nvarchar(20), CompanyCode nvarchar(20));
GO
CREATE DATABASE esa3
GO
USE esa3;
CREATE TABLE Documenti (Numero int, Descrizione nvarchar(100));
INSERT INTO Documenti VALUES (1, N'Fattura 1/2026');
GO
CREATE DATABASE SIGIP_AZ02
GO
USE SIGIP_AZ02;
CREATE TABLE eSigipOrtems (EnvName nvarchar(128), DBUsrName nvarchar(128), ConfName nvarchar(128));
INSERT INTO eSigipOrtems VALUES ('ORT_ENV', 'ORT_DBUSR', 'ORT_CONF');
GO
CREATE DATABASE esa_old
GO
CREATE DATABASE ORT_ENV
GO
CREATE DATABASE ORT_DBUSR
GO
CREATE DATABASE ORT_CONF
GO
