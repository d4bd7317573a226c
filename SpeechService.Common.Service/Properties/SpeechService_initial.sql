-- Initial schema of the SpeechLive service database (schema version 6.0).
-- Written in SQL that both SQL Server and SQLite accept; statements are separated by GO lines.
CREATE TABLE [DICTATION] (
    [LiveDictationID] UNIQUEIDENTIFIER NOT NULL,
    [LivePseudoHierarchy] UNIQUEIDENTIFIER NOT NULL,
    [LiveAccountID] INT NULL,
    [LiveTSJobID] NVARCHAR(255) NULL,
    [LocalFullFileSpec] NVARCHAR(1024) NULL,
    [LocalXmlFileHashInBase64] NVARCHAR(255) NULL,
    [LocalQueuedByUserName] NVARCHAR(255) NULL,
    [LocalQueueState] INT NOT NULL,
    [QueuedAtLocalTime] DATETIME NOT NULL,
    [QueuedAtUtc] DATETIME NOT NULL,
    [LastChangedLocalTime] DATETIME NULL,
    [LastChangedUtc] DATETIME NULL,
    [UploadAttemptCounter] INT NOT NULL DEFAULT 0,
    [UploadLastAttemptLocalTime] DATETIME NULL,
    [UploadLastAttemptUtc] DATETIME NULL,
    [ReceiveAttemptCounter] INT NOT NULL DEFAULT 0,
    [ReceiveLastAttemptLocalTime] DATETIME NULL,
    [ReceiveLastAttemptUtc] DATETIME NULL,
    CONSTRAINT [PK_DICTATION] PRIMARY KEY ([LiveDictationID])
);
GO
CREATE TABLE [LIVEACCOUNT] (
    [LiveAccountID] INT NOT NULL,
    [LiveAccountUserEmailEnc] NVARCHAR(1024) NULL,
    [LiveAccountUserPwdEnc] NVARCHAR(1024) NULL,
    [CreatedOnDateTimeUtc] DATETIME NOT NULL,
    [ValidUntilDateTimeUtc] DATETIME NULL,
    [LastModifiedOnDateTimeUtc] DATETIME NULL,
    CONSTRAINT [PK_LIVEACCOUNT] PRIMARY KEY ([LiveAccountID])
);
GO
CREATE TABLE [SETTING] (
    [SettingName] NVARCHAR(255) NOT NULL,
    [SettingValue] NTEXT NULL,
    CONSTRAINT [PK_SETTING] PRIMARY KEY ([SettingName])
);
GO
CREATE TABLE [VERSION] (
    [DbVersion] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_VERSION] PRIMARY KEY ([DbVersion])
);
GO
