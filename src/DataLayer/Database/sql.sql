CREATE TABLE DBVersion (version nvarchar(50) NOT NULL, app nvarchar(50) NOT NULL PRIMARY KEY);
CREATE TABLE SyncToServer (oid uniqueidentifier NOT NULL PRIMARY KEY, query nvarchar(max), crt_at datetime, upl_at datetime, state int);
CREATE TABLE EmployeesPicture (idEmployeesPictures uniqueidentifier NOT NULL PRIMARY KEY, idEmployee nvarchar(50), imageName nvarchar(255), imageBytes varbinary(max), createdAt datetime);
CREATE TABLE VisitorsPicture (idVisitorsPictures uniqueidentifier NOT NULL PRIMARY KEY, idVisitors nvarchar(50), imageName nvarchar(255), imageBytes varbinary(max), createdAt datetime);
CREATE TABLE LprInfoReceived (idLprInfoReceived uniqueidentifier NOT NULL PRIMARY KEY, [date] datetime, plate nvarchar(50), imageName nvarchar(255), imageBytes varbinary(max), idDevices nvarchar(50), plateProcessed bit, createdAt datetime);
CREATE TABLE EmployeesQRCode (idEmployeesQRCode uniqueidentifier NOT NULL PRIMARY KEY, idEmployees nvarchar(50), imageName nvarchar(255), imageBytes varbinary(max), createdAt datetime);
CREATE TABLE WarningsDocuments (idWarningsDocuments uniqueidentifier NOT NULL PRIMARY KEY, idWarnings nvarchar(50), documentName nvarchar(255), documentBytes varbinary(max), createdAt datetime);
CREATE TABLE Employees (idEmployees nvarchar(50) NOT NULL PRIMARY KEY, number int NOT NULL);
CREATE TABLE Accounts (Account_id nvarchar(50) NOT NULL PRIMARY KEY, Client_id nvarchar(50), AccountType_id nvarchar(50), ConnectionString nvarchar(max), state int, ExpirationDate datetime, ModuleMonitor bit, [ORDER] int, lastReport datetime);
