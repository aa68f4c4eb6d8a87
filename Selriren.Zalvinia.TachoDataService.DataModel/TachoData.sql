-- Creates the tables of TachoDataEntities in a new SQLite database and the rows the code looks up by name.
-- sqlite3 TachoData.sqlite < TachoData.sql

PRAGMA foreign_keys = ON;

CREATE TABLE "Activity" (
    "ID" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar
);

CREATE TABLE "Activity_Data" (
    "ID" integer PRIMARY KEY AUTOINCREMENT,
    "Activity_ID" integer NOT NULL,
    "Begin_Time" datetime NOT NULL,
    "End_Time" datetime NOT NULL,
    "Mileage" integer,
    "Card_ID" integer,
    "Device_ID" integer,
    FOREIGN KEY ("Activity_ID") REFERENCES "Activity" ("ID"),
    FOREIGN KEY ("Card_ID") REFERENCES "CardSet" ("CardId"),
    FOREIGN KEY ("Device_ID") REFERENCES "DeviceSet" ("DeviceId")
);

CREATE TABLE "CardDatas" (
    "CardDataId" integer PRIMARY KEY AUTOINCREMENT,
    "DateFrom" datetime NOT NULL,
    "DateTo" datetime NOT NULL,
    "Data" blob,
    "CardCardId" integer NOT NULL,
    "UploadDate" datetime,
    "LoadingDate" datetime,
    "DeviceId" integer,
    FOREIGN KEY ("CardCardId") REFERENCES "CardSet" ("CardId"),
    FOREIGN KEY ("DeviceId") REFERENCES "DeviceSet" ("DeviceId")
);

CREATE TABLE "CardSet" (
    "CardId" integer PRIMARY KEY AUTOINCREMENT,
    "CardNumber" nvarchar,
    "Description" nvarchar,
    "CardHolderName" nvarchar,
    "ExpiryDate" datetime,
    "CardHolderTelephone" nvarchar,
    "CardHolderEmail" nvarchar,
    "LoadingDate" datetime,
    "UploadDate" datetime
);

CREATE TABLE "DeviceDatas" (
    "DeviceDataId" integer PRIMARY KEY AUTOINCREMENT,
    "Data" blob,
    "DateFrom" datetime,
    "DateTo" datetime,
    "UploadDate" datetime NOT NULL,
    "DeviceDeviceId" integer NOT NULL,
    FOREIGN KEY ("DeviceDeviceId") REFERENCES "DeviceSet" ("DeviceId")
);

CREATE TABLE "DeviceSet" (
    "DeviceId" integer PRIMARY KEY AUTOINCREMENT,
    "DeviceNumber" nvarchar,
    "Description" nvarchar,
    "DeviceTypeId" integer NOT NULL,
    "VehicleNumber" nvarchar,
    "DateNextService" datetime,
    "ManufactureName" nvarchar,
    "DeviceOwnerTelephone" nvarchar,
    "DeviceOwnerEmail" nvarchar,
    "LoadingDate" datetime,
    "UploadDate" datetime,
    "Id" nvarchar,
    FOREIGN KEY ("DeviceTypeId") REFERENCES "DeviceType" ("DeviceTypeId")
);

CREATE TABLE "DeviceType" (
    "DeviceTypeId" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Description" nvarchar
);

CREATE TABLE "Enterprise" (
    "EnterpriseId" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Description" nvarchar,
    "Address" nvarchar,
    "Telephone" nvarchar,
    "Email" nvarchar,
    "CardNumber" nvarchar,
    "TaxpayerId" nvarchar
);

CREATE TABLE "Event" (
    "ID" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar
);

CREATE TABLE "Event_Data" (
    "ID" integer PRIMARY KEY AUTOINCREMENT,
    "Event_ID" integer NOT NULL,
    "Begin_Time" datetime NOT NULL,
    "End_Time" datetime NOT NULL,
    "Card_ID" integer,
    "Device_ID" integer,
    FOREIGN KEY ("Card_ID") REFERENCES "CardSet" ("CardId"),
    FOREIGN KEY ("Device_ID") REFERENCES "DeviceSet" ("DeviceId"),
    FOREIGN KEY ("Event_ID") REFERENCES "Event" ("ID")
);

CREATE TABLE "OperatorRole" (
    "OperatorRoleId" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Description" nvarchar
);

CREATE TABLE "OperatorSet" (
    "OperatorId" integer PRIMARY KEY AUTOINCREMENT,
    "Login" nvarchar,
    "Name" nvarchar,
    "Description" nvarchar,
    "Password" nvarchar,
    "OperatorStatusId" integer NOT NULL,
    "OperatorRoleId" integer NOT NULL,
    "Telephone" nvarchar,
    "Email" nvarchar,
    "Image" blob,
    FOREIGN KEY ("OperatorRoleId") REFERENCES "OperatorRole" ("OperatorRoleId"),
    FOREIGN KEY ("OperatorStatusId") REFERENCES "OperatorStatus" ("OperatorStatusId")
);

CREATE TABLE "OperatorStatus" (
    "OperatorStatusId" integer PRIMARY KEY AUTOINCREMENT,
    "Name" nvarchar,
    "Description" nvarchar
);

CREATE TABLE "EnterpriseCardSet" (
    "Enterprise_EnterpriseId" integer NOT NULL REFERENCES "Enterprise" ("EnterpriseId"),
    "CardSet_CardId" integer NOT NULL REFERENCES "CardSet" ("CardId"),
    PRIMARY KEY ("Enterprise_EnterpriseId", "CardSet_CardId")
);

CREATE TABLE "EnterpriseDeviceSet" (
    "Enterprise_EnterpriseId" integer NOT NULL REFERENCES "Enterprise" ("EnterpriseId"),
    "DeviceSet_DeviceId" integer NOT NULL REFERENCES "DeviceSet" ("DeviceId"),
    PRIMARY KEY ("Enterprise_EnterpriseId", "DeviceSet_DeviceId")
);

CREATE TABLE "EnterpriseOperatorSet" (
    "Enterprise_EnterpriseId" integer NOT NULL REFERENCES "Enterprise" ("EnterpriseId"),
    "OperatorSet_OperatorId" integer NOT NULL REFERENCES "OperatorSet" ("OperatorId"),
    PRIMARY KEY ("Enterprise_EnterpriseId", "OperatorSet_OperatorId")
);

-- Looked up by name: the device type of the vehicle units (DeviceDataReport.cs, SolvaTec.cs),
-- the role that may change enterprises (EnterpriseDataTreater.cs), and a status for new operators.
INSERT INTO "DeviceType" ("Name", "Description") VALUES ('SolvaTec', 'Бортовое устройство SolvaTec');
INSERT INTO "OperatorRole" ("Name", "Description") VALUES ('Administrator', 'Администратор');
INSERT INTO "OperatorRole" ("Name", "Description") VALUES ('Operator', 'Оператор');
INSERT INTO "OperatorStatus" ("Name", "Description") VALUES ('Active', 'Активен');
