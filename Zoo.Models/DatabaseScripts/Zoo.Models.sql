-- Zoo.Models database: tables and the stored procedures the DataAccess classes call (batches split on GO lines).

CREATE TABLE Aquarium (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NULL,
    CreatedDate DATETIME2 NOT NULL,
    CreatedBy NVARCHAR(255) NULL,
    UpdatedDate DATETIME2 NOT NULL,
    UpdatedBy NVARCHAR(255) NULL,
    AddressLine1 NVARCHAR(255) NULL,
    AddressLine2 NVARCHAR(255) NULL,
    City NVARCHAR(255) NULL,
    State NVARCHAR(255) NULL,
    Zip NVARCHAR(255) NULL,
    PhoneNumber NVARCHAR(255) NULL,
    Version INT NOT NULL,
    VersionId UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE Zoo (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NULL,
    CreatedDate DATETIME2 NOT NULL,
    CreatedBy NVARCHAR(255) NULL,
    UpdatedDate DATETIME2 NOT NULL,
    UpdatedBy NVARCHAR(255) NULL,
    OnSiteAquariumId UNIQUEIDENTIFIER NULL,
    AddressLine1 NVARCHAR(255) NULL,
    AddressLine2 NVARCHAR(255) NULL,
    City NVARCHAR(255) NULL,
    State NVARCHAR(255) NULL,
    Zip NVARCHAR(255) NULL,
    PhoneNumber NVARCHAR(255) NULL,
    Version INT NOT NULL,
    VersionId UNIQUEIDENTIFIER NOT NULL,
    CONSTRAINT FK_Zoo_OnSiteAquarium FOREIGN KEY (OnSiteAquariumId) REFERENCES Aquarium (Id) ON DELETE SET NULL
);

CREATE TABLE Animal (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Name NVARCHAR(255) NULL,
    CreatedDate DATETIME2 NOT NULL,
    CreatedBy NVARCHAR(255) NULL,
    UpdatedDate DATETIME2 NOT NULL,
    UpdatedBy NVARCHAR(255) NULL,
    Legs INT NOT NULL,
    ModelType NVARCHAR(255) NOT NULL,
    Version INT NOT NULL,
    VersionId UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE Fish (
    AnimalId UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Fins INT NOT NULL,
    CONSTRAINT FK_Fish_Animal FOREIGN KEY (AnimalId) REFERENCES Animal (Id) ON DELETE CASCADE
);

CREATE TABLE Mammal (
    AnimalId UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    Arms INT NOT NULL,
    CONSTRAINT FK_Mammal_Animal FOREIGN KEY (AnimalId) REFERENCES Animal (Id) ON DELETE CASCADE
);

CREATE TABLE Zoo_Animals_Animal (
    ParentId UNIQUEIDENTIFIER NOT NULL,
    ChildId UNIQUEIDENTIFIER NOT NULL,
    [Index] INT NOT NULL,
    CONSTRAINT PK_Zoo_Animals_Animal PRIMARY KEY (ParentId, ChildId),
    CONSTRAINT FK_Zoo_Animals_Animal_Parent FOREIGN KEY (ParentId) REFERENCES Zoo (Id) ON DELETE CASCADE,
    CONSTRAINT FK_Zoo_Animals_Animal_Child FOREIGN KEY (ChildId) REFERENCES Animal (Id) ON DELETE CASCADE
);

CREATE TABLE Aquarium_Fish_Fish (
    ParentId UNIQUEIDENTIFIER NOT NULL,
    ChildId UNIQUEIDENTIFIER NOT NULL,
    [Index] INT NOT NULL,
    CONSTRAINT PK_Aquarium_Fish_Fish PRIMARY KEY (ParentId, ChildId),
    CONSTRAINT FK_Aquarium_Fish_Fish_Parent FOREIGN KEY (ParentId) REFERENCES Aquarium (Id) ON DELETE CASCADE,
    CONSTRAINT FK_Aquarium_Fish_Fish_Child FOREIGN KEY (ChildId) REFERENCES Fish (AnimalId) ON DELETE CASCADE
);

CREATE INDEX IX_Zoo_VersionId ON Zoo (VersionId);
CREATE INDEX IX_Aquarium_VersionId ON Aquarium (VersionId);
CREATE INDEX IX_Animal_VersionId ON Animal (VersionId);
CREATE INDEX IX_Zoo_Animals_Animal_ChildId ON Zoo_Animals_Animal (ChildId);
CREATE INDEX IX_Aquarium_Fish_Fish_ChildId ON Aquarium_Fish_Fish (ChildId);
GO

-- Zoo

CREATE PROCEDURE ZooGetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT z.* FROM Zoo z
    WHERE z.Version = (SELECT MAX(v.Version) FROM Zoo v WHERE v.VersionId = z.VersionId)
    ORDER BY z.Name;
END
GO

CREATE PROCEDURE ZooGetById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT z.* FROM Zoo z WHERE z.Id = @Id;
END
GO

CREATE PROCEDURE ZooGetAllVersionById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT z.* FROM Zoo z
    WHERE z.VersionId = (SELECT v.VersionId FROM Zoo v WHERE v.Id = @Id)
    ORDER BY z.Version;
END
GO

CREATE PROCEDURE ZooGetByField
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT z.* FROM Zoo z
    WHERE z.Version = (SELECT MAX(v.Version) FROM Zoo v WHERE v.VersionId = z.VersionId)
      AND LOWER(CASE LOWER(@FieldName)
            WHEN 'id' THEN CAST(z.Id AS NVARCHAR(36))
            WHEN 'name' THEN z.Name
            WHEN 'createddate' THEN CAST(z.CreatedDate AS NVARCHAR(30))
            WHEN 'createdby' THEN z.CreatedBy
            WHEN 'updateddate' THEN CAST(z.UpdatedDate AS NVARCHAR(30))
            WHEN 'updatedby' THEN z.UpdatedBy
            WHEN 'onsiteaquariumid' THEN CAST(z.OnSiteAquariumId AS NVARCHAR(36))
            WHEN 'addressline1' THEN z.AddressLine1
            WHEN 'addressline2' THEN z.AddressLine2
            WHEN 'city' THEN z.City
            WHEN 'state' THEN z.State
            WHEN 'zip' THEN z.Zip
            WHEN 'phonenumber' THEN z.PhoneNumber
            WHEN 'version' THEN CAST(z.Version AS NVARCHAR(12))
            WHEN 'versionid' THEN CAST(z.VersionId AS NVARCHAR(36))
          END) = LOWER(@FieldValue)
    ORDER BY z.Name;
END
GO

CREATE PROCEDURE ZooExists
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Zoo z
        WHERE z.Version = (SELECT MAX(v.Version) FROM Zoo v WHERE v.VersionId = z.VersionId)
          AND LOWER(CASE LOWER(@FieldName)
                WHEN 'id' THEN CAST(z.Id AS NVARCHAR(36))
                WHEN 'name' THEN z.Name
                WHEN 'createddate' THEN CAST(z.CreatedDate AS NVARCHAR(30))
                WHEN 'createdby' THEN z.CreatedBy
                WHEN 'updateddate' THEN CAST(z.UpdatedDate AS NVARCHAR(30))
                WHEN 'updatedby' THEN z.UpdatedBy
                WHEN 'onsiteaquariumid' THEN CAST(z.OnSiteAquariumId AS NVARCHAR(36))
                WHEN 'addressline1' THEN z.AddressLine1
                WHEN 'addressline2' THEN z.AddressLine2
                WHEN 'city' THEN z.City
                WHEN 'state' THEN z.State
                WHEN 'zip' THEN z.Zip
                WHEN 'phonenumber' THEN z.PhoneNumber
                WHEN 'version' THEN CAST(z.Version AS NVARCHAR(12))
                WHEN 'versionid' THEN CAST(z.VersionId AS NVARCHAR(36))
              END) = LOWER(@FieldValue))
        THEN 1 ELSE 0 END AS BIT) AS RecordExists;
END
GO

CREATE PROCEDURE ZooSave
    @Id UNIQUEIDENTIFIER = NULL,
    @Name NVARCHAR(255) = NULL,
    @CreatedDate DATETIME2 = NULL,
    @CreatedBy NVARCHAR(255) = NULL,
    @UpdatedDate DATETIME2 = NULL,
    @UpdatedBy NVARCHAR(255) = NULL,
    @OnSiteAquariumId UNIQUEIDENTIFIER = NULL,
    @AddressLine1 NVARCHAR(255) = NULL,
    @AddressLine2 NVARCHAR(255) = NULL,
    @City NVARCHAR(255) = NULL,
    @State NVARCHAR(255) = NULL,
    @Zip NVARCHAR(255) = NULL,
    @PhoneNumber NVARCHAR(255) = NULL,
    @Version INT = NULL,
    @VersionId UNIQUEIDENTIFIER = NULL,
    @Identity UNIQUEIDENTIFIER = NULL OUTPUT,
    @NewVersion INT = NULL OUTPUT,
    @NewVersionId UNIQUEIDENTIFIER = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Zoo WHERE Id = @Id)
    BEGIN
        UPDATE Zoo SET Name = @Name, CreatedDate = @CreatedDate, CreatedBy = @CreatedBy,
            UpdatedDate = @UpdatedDate, UpdatedBy = @UpdatedBy, OnSiteAquariumId = @OnSiteAquariumId,
            AddressLine1 = @AddressLine1, AddressLine2 = @AddressLine2, City = @City, State = @State,
            Zip = @Zip, PhoneNumber = @PhoneNumber
        WHERE Id = @Id;
    END
    ELSE
    BEGIN
        IF @Id IS NULL OR @Id = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @Id = NEWID();
        END
        IF @VersionId IS NULL OR @VersionId = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @VersionId = NEWID();
        END
        SET @NewVersion = COALESCE((SELECT MAX(Version) FROM Zoo WHERE VersionId = @VersionId), 0) + 1;
        INSERT INTO Zoo (Id, Name, CreatedDate, CreatedBy, UpdatedDate, UpdatedBy, OnSiteAquariumId,
            AddressLine1, AddressLine2, City, State, Zip, PhoneNumber, Version, VersionId)
        VALUES (@Id, @Name, @CreatedDate, @CreatedBy, @UpdatedDate, @UpdatedBy, @OnSiteAquariumId,
            @AddressLine1, @AddressLine2, @City, @State, @Zip, @PhoneNumber, @NewVersion, @VersionId);
    END
    SELECT @Identity = Id, @NewVersion = Version, @NewVersionId = VersionId FROM Zoo WHERE Id = @Id;
END
GO

CREATE PROCEDURE ZooDeleteById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zoo WHERE Id = @Id;
END
GO

CREATE PROCEDURE Zoo_OnSiteAquariumIdByParentId
    @ParentId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT OnSiteAquariumId FROM Zoo WHERE Id = @ParentId;
END
GO

-- Aquarium

CREATE PROCEDURE AquariumGetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT q.* FROM Aquarium q
    WHERE q.Version = (SELECT MAX(v.Version) FROM Aquarium v WHERE v.VersionId = q.VersionId)
    ORDER BY q.Name;
END
GO

CREATE PROCEDURE AquariumGetById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT q.* FROM Aquarium q WHERE q.Id = @Id;
END
GO

CREATE PROCEDURE AquariumGetAllVersionById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT q.* FROM Aquarium q
    WHERE q.VersionId = (SELECT v.VersionId FROM Aquarium v WHERE v.Id = @Id)
    ORDER BY q.Version;
END
GO

CREATE PROCEDURE AquariumGetByField
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT q.* FROM Aquarium q
    WHERE q.Version = (SELECT MAX(v.Version) FROM Aquarium v WHERE v.VersionId = q.VersionId)
      AND LOWER(CASE LOWER(@FieldName)
            WHEN 'id' THEN CAST(q.Id AS NVARCHAR(36))
            WHEN 'name' THEN q.Name
            WHEN 'createddate' THEN CAST(q.CreatedDate AS NVARCHAR(30))
            WHEN 'createdby' THEN q.CreatedBy
            WHEN 'updateddate' THEN CAST(q.UpdatedDate AS NVARCHAR(30))
            WHEN 'updatedby' THEN q.UpdatedBy
            WHEN 'addressline1' THEN q.AddressLine1
            WHEN 'addressline2' THEN q.AddressLine2
            WHEN 'city' THEN q.City
            WHEN 'state' THEN q.State
            WHEN 'zip' THEN q.Zip
            WHEN 'phonenumber' THEN q.PhoneNumber
            WHEN 'version' THEN CAST(q.Version AS NVARCHAR(12))
            WHEN 'versionid' THEN CAST(q.VersionId AS NVARCHAR(36))
          END) = LOWER(@FieldValue)
    ORDER BY q.Name;
END
GO

CREATE PROCEDURE AquariumExists
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Aquarium q
        WHERE q.Version = (SELECT MAX(v.Version) FROM Aquarium v WHERE v.VersionId = q.VersionId)
          AND LOWER(CASE LOWER(@FieldName)
                WHEN 'id' THEN CAST(q.Id AS NVARCHAR(36))
                WHEN 'name' THEN q.Name
                WHEN 'createddate' THEN CAST(q.CreatedDate AS NVARCHAR(30))
                WHEN 'createdby' THEN q.CreatedBy
                WHEN 'updateddate' THEN CAST(q.UpdatedDate AS NVARCHAR(30))
                WHEN 'updatedby' THEN q.UpdatedBy
                WHEN 'addressline1' THEN q.AddressLine1
                WHEN 'addressline2' THEN q.AddressLine2
                WHEN 'city' THEN q.City
                WHEN 'state' THEN q.State
                WHEN 'zip' THEN q.Zip
                WHEN 'phonenumber' THEN q.PhoneNumber
                WHEN 'version' THEN CAST(q.Version AS NVARCHAR(12))
                WHEN 'versionid' THEN CAST(q.VersionId AS NVARCHAR(36))
              END) = LOWER(@FieldValue))
        THEN 1 ELSE 0 END AS BIT) AS RecordExists;
END
GO

CREATE PROCEDURE AquariumSave
    @Id UNIQUEIDENTIFIER = NULL,
    @Name NVARCHAR(255) = NULL,
    @CreatedDate DATETIME2 = NULL,
    @CreatedBy NVARCHAR(255) = NULL,
    @UpdatedDate DATETIME2 = NULL,
    @UpdatedBy NVARCHAR(255) = NULL,
    @AddressLine1 NVARCHAR(255) = NULL,
    @AddressLine2 NVARCHAR(255) = NULL,
    @City NVARCHAR(255) = NULL,
    @State NVARCHAR(255) = NULL,
    @Zip NVARCHAR(255) = NULL,
    @PhoneNumber NVARCHAR(255) = NULL,
    @Version INT = NULL,
    @VersionId UNIQUEIDENTIFIER = NULL,
    @Identity UNIQUEIDENTIFIER = NULL OUTPUT,
    @NewVersion INT = NULL OUTPUT,
    @NewVersionId UNIQUEIDENTIFIER = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Aquarium WHERE Id = @Id)
    BEGIN
        UPDATE Aquarium SET Name = @Name, CreatedDate = @CreatedDate, CreatedBy = @CreatedBy,
            UpdatedDate = @UpdatedDate, UpdatedBy = @UpdatedBy,
            AddressLine1 = @AddressLine1, AddressLine2 = @AddressLine2, City = @City, State = @State,
            Zip = @Zip, PhoneNumber = @PhoneNumber
        WHERE Id = @Id;
    END
    ELSE
    BEGIN
        IF @Id IS NULL OR @Id = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @Id = NEWID();
        END
        IF @VersionId IS NULL OR @VersionId = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @VersionId = NEWID();
        END
        SET @NewVersion = COALESCE((SELECT MAX(Version) FROM Aquarium WHERE VersionId = @VersionId), 0) + 1;
        INSERT INTO Aquarium (Id, Name, CreatedDate, CreatedBy, UpdatedDate, UpdatedBy,
            AddressLine1, AddressLine2, City, State, Zip, PhoneNumber, Version, VersionId)
        VALUES (@Id, @Name, @CreatedDate, @CreatedBy, @UpdatedDate, @UpdatedBy,
            @AddressLine1, @AddressLine2, @City, @State, @Zip, @PhoneNumber, @NewVersion, @VersionId);
    END
    SELECT @Identity = Id, @NewVersion = Version, @NewVersionId = VersionId FROM Aquarium WHERE Id = @Id;
END
GO

CREATE PROCEDURE AquariumDeleteById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Aquarium WHERE Id = @Id;
END
GO

-- Animal (the base row of Fish and Mammal too)

CREATE PROCEDURE AnimalGetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.* FROM Animal a
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE AnimalGetById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.* FROM Animal a WHERE a.Id = @Id;
END
GO

CREATE PROCEDURE AnimalGetAllVersionById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.* FROM Animal a
    WHERE a.VersionId = (SELECT v.VersionId FROM Animal v WHERE v.Id = @Id)
    ORDER BY a.Version;
END
GO

CREATE PROCEDURE AnimalGetByField
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.* FROM Animal a
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
      AND LOWER(CASE LOWER(@FieldName)
            WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
            WHEN 'name' THEN a.Name
            WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
            WHEN 'createdby' THEN a.CreatedBy
            WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
            WHEN 'updatedby' THEN a.UpdatedBy
            WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
            WHEN 'modeltype' THEN a.ModelType
            WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
            WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
          END) = LOWER(@FieldValue)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE AnimalExists
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Animal a
        WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
          AND LOWER(CASE LOWER(@FieldName)
                WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
                WHEN 'name' THEN a.Name
                WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
                WHEN 'createdby' THEN a.CreatedBy
                WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
                WHEN 'updatedby' THEN a.UpdatedBy
                WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
                WHEN 'modeltype' THEN a.ModelType
                WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
                WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
              END) = LOWER(@FieldValue))
        THEN 1 ELSE 0 END AS BIT) AS RecordExists;
END
GO

CREATE PROCEDURE AnimalSave
    @Id UNIQUEIDENTIFIER = NULL,
    @Name NVARCHAR(255) = NULL,
    @CreatedDate DATETIME2 = NULL,
    @CreatedBy NVARCHAR(255) = NULL,
    @UpdatedDate DATETIME2 = NULL,
    @UpdatedBy NVARCHAR(255) = NULL,
    @Legs INT = NULL,
    @ModelType NVARCHAR(255) = NULL,
    @Version INT = NULL,
    @VersionId UNIQUEIDENTIFIER = NULL,
    @Identity UNIQUEIDENTIFIER = NULL OUTPUT,
    @NewVersion INT = NULL OUTPUT,
    @NewVersionId UNIQUEIDENTIFIER = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Animal WHERE Id = @Id)
    BEGIN
        UPDATE Animal SET Name = @Name, CreatedDate = @CreatedDate, CreatedBy = @CreatedBy,
            UpdatedDate = @UpdatedDate, UpdatedBy = @UpdatedBy, Legs = COALESCE(@Legs, 0),
            ModelType = COALESCE(@ModelType, ModelType)
        WHERE Id = @Id;
    END
    ELSE
    BEGIN
        IF @Id IS NULL OR @Id = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @Id = NEWID();
        END
        IF @VersionId IS NULL OR @VersionId = '00000000-0000-0000-0000-000000000000'
        BEGIN
            SET @VersionId = NEWID();
        END
        SET @NewVersion = COALESCE((SELECT MAX(Version) FROM Animal WHERE VersionId = @VersionId), 0) + 1;
        INSERT INTO Animal (Id, Name, CreatedDate, CreatedBy, UpdatedDate, UpdatedBy, Legs, ModelType, Version, VersionId)
        VALUES (@Id, @Name, @CreatedDate, @CreatedBy, @UpdatedDate, @UpdatedBy, COALESCE(@Legs, 0),
            COALESCE(@ModelType, 'Animal'), @NewVersion, @VersionId);
    END
    SELECT @Identity = Id, @NewVersion = Version, @NewVersionId = VersionId FROM Animal WHERE Id = @Id;
END
GO

CREATE PROCEDURE AnimalDeleteById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Animal WHERE Id = @Id;
END
GO

-- Fish (Animal row + Fish.Fins)

CREATE PROCEDURE FishGetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, f.Fins FROM Animal a INNER JOIN Fish f ON f.AnimalId = a.Id
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE FishGetById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, f.Fins FROM Animal a INNER JOIN Fish f ON f.AnimalId = a.Id WHERE a.Id = @Id;
END
GO

CREATE PROCEDURE FishGetAllVersionById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, f.Fins FROM Animal a INNER JOIN Fish f ON f.AnimalId = a.Id
    WHERE a.VersionId = (SELECT v.VersionId FROM Animal v WHERE v.Id = @Id)
    ORDER BY a.Version;
END
GO

CREATE PROCEDURE FishGetByField
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, f.Fins FROM Animal a INNER JOIN Fish f ON f.AnimalId = a.Id
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
      AND LOWER(CASE LOWER(@FieldName)
            WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
            WHEN 'name' THEN a.Name
            WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
            WHEN 'createdby' THEN a.CreatedBy
            WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
            WHEN 'updatedby' THEN a.UpdatedBy
            WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
            WHEN 'modeltype' THEN a.ModelType
            WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
            WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
            WHEN 'fins' THEN CAST(f.Fins AS NVARCHAR(12))
          END) = LOWER(@FieldValue)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE FishExists
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Animal a INNER JOIN Fish f ON f.AnimalId = a.Id
        WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
          AND LOWER(CASE LOWER(@FieldName)
                WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
                WHEN 'name' THEN a.Name
                WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
                WHEN 'createdby' THEN a.CreatedBy
                WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
                WHEN 'updatedby' THEN a.UpdatedBy
                WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
                WHEN 'modeltype' THEN a.ModelType
                WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
                WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
                WHEN 'fins' THEN CAST(f.Fins AS NVARCHAR(12))
              END) = LOWER(@FieldValue))
        THEN 1 ELSE 0 END AS BIT) AS RecordExists;
END
GO

CREATE PROCEDURE FishSave
    @AnimalId UNIQUEIDENTIFIER = NULL,
    @Fins INT = NULL,
    @Identity UNIQUEIDENTIFIER = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Fish WHERE AnimalId = @AnimalId)
    BEGIN
        UPDATE Fish SET Fins = COALESCE(@Fins, 0) WHERE AnimalId = @AnimalId;
    END
    ELSE
    BEGIN
        INSERT INTO Fish (AnimalId, Fins) VALUES (@AnimalId, COALESCE(@Fins, 0));
    END
    SET @Identity = @AnimalId;
END
GO

CREATE PROCEDURE FishDeleteById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Animal WHERE Id = @Id AND EXISTS (SELECT 1 FROM Fish WHERE AnimalId = @Id);
END
GO

-- Mammal (Animal row + Mammal.Arms)

CREATE PROCEDURE MammalGetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, m.Arms FROM Animal a INNER JOIN Mammal m ON m.AnimalId = a.Id
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE MammalGetById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, m.Arms FROM Animal a INNER JOIN Mammal m ON m.AnimalId = a.Id WHERE a.Id = @Id;
END
GO

CREATE PROCEDURE MammalGetAllVersionById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, m.Arms FROM Animal a INNER JOIN Mammal m ON m.AnimalId = a.Id
    WHERE a.VersionId = (SELECT v.VersionId FROM Animal v WHERE v.Id = @Id)
    ORDER BY a.Version;
END
GO

CREATE PROCEDURE MammalGetByField
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, m.Arms FROM Animal a INNER JOIN Mammal m ON m.AnimalId = a.Id
    WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
      AND LOWER(CASE LOWER(@FieldName)
            WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
            WHEN 'name' THEN a.Name
            WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
            WHEN 'createdby' THEN a.CreatedBy
            WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
            WHEN 'updatedby' THEN a.UpdatedBy
            WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
            WHEN 'modeltype' THEN a.ModelType
            WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
            WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
            WHEN 'arms' THEN CAST(m.Arms AS NVARCHAR(12))
          END) = LOWER(@FieldValue)
    ORDER BY a.Name;
END
GO

CREATE PROCEDURE MammalExists
    @FieldName NVARCHAR(128) = NULL,
    @FieldValue NVARCHAR(4000) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM Animal a INNER JOIN Mammal m ON m.AnimalId = a.Id
        WHERE a.Version = (SELECT MAX(v.Version) FROM Animal v WHERE v.VersionId = a.VersionId)
          AND LOWER(CASE LOWER(@FieldName)
                WHEN 'id' THEN CAST(a.Id AS NVARCHAR(36))
                WHEN 'name' THEN a.Name
                WHEN 'createddate' THEN CAST(a.CreatedDate AS NVARCHAR(30))
                WHEN 'createdby' THEN a.CreatedBy
                WHEN 'updateddate' THEN CAST(a.UpdatedDate AS NVARCHAR(30))
                WHEN 'updatedby' THEN a.UpdatedBy
                WHEN 'legs' THEN CAST(a.Legs AS NVARCHAR(12))
                WHEN 'modeltype' THEN a.ModelType
                WHEN 'version' THEN CAST(a.Version AS NVARCHAR(12))
                WHEN 'versionid' THEN CAST(a.VersionId AS NVARCHAR(36))
                WHEN 'arms' THEN CAST(m.Arms AS NVARCHAR(12))
              END) = LOWER(@FieldValue))
        THEN 1 ELSE 0 END AS BIT) AS RecordExists;
END
GO

CREATE PROCEDURE MammalSave
    @AnimalId UNIQUEIDENTIFIER = NULL,
    @Arms INT = NULL,
    @Identity UNIQUEIDENTIFIER = NULL OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Mammal WHERE AnimalId = @AnimalId)
    BEGIN
        UPDATE Mammal SET Arms = COALESCE(@Arms, 0) WHERE AnimalId = @AnimalId;
    END
    ELSE
    BEGIN
        INSERT INTO Mammal (AnimalId, Arms) VALUES (@AnimalId, COALESCE(@Arms, 0));
    END
    SET @Identity = @AnimalId;
END
GO

CREATE PROCEDURE MammalDeleteById
    @Id UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Animal WHERE Id = @Id AND EXISTS (SELECT 1 FROM Mammal WHERE AnimalId = @Id);
END
GO

-- Zoo.Animals links (child rows as AnimalDA fills them)

CREATE PROCEDURE Zoo_Animals_AnimalAddChildToParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL,
    @Index INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Zoo_Animals_Animal WHERE ParentId = @ParentId AND ChildId = @ChildId)
    BEGIN
        UPDATE Zoo_Animals_Animal SET [Index] = CASE WHEN @Index IS NULL OR @Index < 0 THEN [Index] ELSE @Index END
        WHERE ParentId = @ParentId AND ChildId = @ChildId;
    END
    ELSE
    BEGIN
        IF @Index IS NULL OR @Index < 0
        BEGIN
            SET @Index = COALESCE((SELECT MAX([Index]) FROM Zoo_Animals_Animal WHERE ParentId = @ParentId), -1) + 1;
        END
        INSERT INTO Zoo_Animals_Animal (ParentId, ChildId, [Index]) VALUES (@ParentId, @ChildId, @Index);
    END
END
GO

CREATE PROCEDURE Zoo_Animals_AnimalDeleteChildrenFromParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zoo_Animals_Animal WHERE ParentId = @ParentId;
END
GO

CREATE PROCEDURE Zoo_Animals_AnimalDeleteChildFromParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zoo_Animals_Animal WHERE ParentId = @ParentId AND ChildId = @ChildId;
END
GO

CREATE PROCEDURE Zoo_Animals_AnimalByParentId
    @ParentId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.* FROM Zoo_Animals_Animal l INNER JOIN Animal a ON a.Id = l.ChildId
    WHERE l.ParentId = @ParentId
    ORDER BY l.[Index];
END
GO

-- Aquarium.Fish links (child rows as FishDA fills them)

CREATE PROCEDURE Aquarium_Fish_FishAddChildToParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL,
    @Index INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Aquarium_Fish_Fish WHERE ParentId = @ParentId AND ChildId = @ChildId)
    BEGIN
        UPDATE Aquarium_Fish_Fish SET [Index] = CASE WHEN @Index IS NULL OR @Index < 0 THEN [Index] ELSE @Index END
        WHERE ParentId = @ParentId AND ChildId = @ChildId;
    END
    ELSE
    BEGIN
        IF @Index IS NULL OR @Index < 0
        BEGIN
            SET @Index = COALESCE((SELECT MAX([Index]) FROM Aquarium_Fish_Fish WHERE ParentId = @ParentId), -1) + 1;
        END
        INSERT INTO Aquarium_Fish_Fish (ParentId, ChildId, [Index]) VALUES (@ParentId, @ChildId, @Index);
    END
END
GO

CREATE PROCEDURE Aquarium_Fish_FishDeleteChildrenFromParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Aquarium_Fish_Fish WHERE ParentId = @ParentId;
END
GO

CREATE PROCEDURE Aquarium_Fish_FishDeleteChildFromParent
    @ParentId UNIQUEIDENTIFIER = NULL,
    @ChildId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Aquarium_Fish_Fish WHERE ParentId = @ParentId AND ChildId = @ChildId;
END
GO

CREATE PROCEDURE Aquarium_Fish_FishByParentId
    @ParentId UNIQUEIDENTIFIER = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.*, f.Fins FROM Aquarium_Fish_Fish l
        INNER JOIN Fish f ON f.AnimalId = l.ChildId
        INNER JOIN Animal a ON a.Id = f.AnimalId
    WHERE l.ParentId = @ParentId
    ORDER BY l.[Index];
END
GO
