-- Sample GTCBB2 database for the SQL Compact stand-in: sqlite3 GTCBB2.sdf < stubs/GTCBB2.sql
CREATE TABLE RoomCodes (rcId integer PRIMARY KEY AUTOINCREMENT, rcCode nvarchar(10) NOT NULL, rcDescription nvarchar(40) NULL, rcCapacity int NULL, rcRate money NULL, rcOpened datetime NULL);
INSERT INTO RoomCodes (rcCode, rcDescription, rcCapacity, rcRate, rcOpened) VALUES ('HALL', 'Main hall', 120, 85.5, '2024-03-01');
INSERT INTO RoomCodes (rcCode, rcDescription, rcCapacity, rcRate, rcOpened) VALUES ('MEET1', 'Meeting room 1', 12, 20, '2024-05-15');
INSERT INTO RoomCodes (rcCode, rcDescription, rcCapacity, rcRate, rcOpened) VALUES ('STORE', NULL, NULL, NULL, NULL);
