-- BriroTro: the tables it reads, in SQLite form. Create a database with:  sqlite3 Main.sdf < schema.sql
-- Text the filters compare is "collate nocase", as SQL Server Compact compares text without case.

create table Collection (
    CollectionID int primary key,
    Name nvarchar(255) not null,
    ParentID int,                   -- parent folder; NULL at the root
    Type nvarchar(100) not null,    -- Pelrilor.QuabeNix.StaticCollection, Pelrilor.QuabeNix.DynamicCollection or Pelrilor.QuabeNix.CollectionFolder
    Filter ntext,                   -- dynamic collection: the filter, e.g.  Name <@ 'PC' and (Server = 'yes' or Software @ 'office')
    Rollup nvarchar(10),            -- folder: all, any or none
    Invert bit not null default 0   -- dynamic collection: the computers that do not match
);

create table Computer (
    ComputerID int primary key,
    Name nvarchar(255) collate nocase not null,
    OperatingSystem nvarchar(255) collate nocase,
    IsServer bit not null default 0,
    RAM int,                        -- GB
    LastSeen datetime               -- 'yyyy-MM-dd HH:mm:ss'
);

-- members of the static collections
create table CollectionComputer (
    CollectionID int not null,
    ComputerID int not null,
    primary key (CollectionID, ComputerID)
);

-- installed software, one row per program
create table Software (
    ComputerID int not null,
    Name nvarchar(255) collate nocase
);

-- the fields a filter may name: Type is text, boolean, integer, datetime, collection or sql; FieldName is the column compared;
-- ComputerSql, if not empty, is a query on a detail table with {0} for the comparison (it becomes "exists (...)").
create table FilterField (
    Name nvarchar(100) primary key,
    Type nvarchar(20) not null,
    TableName nvarchar(100),
    FieldName nvarchar(100),
    ComputerSql ntext,
    RowSql ntext
);

insert into FilterField values ('Name', 'text', 'Computer', 'Computer.Name', '', '');
insert into FilterField values ('Operating System', 'text', 'Computer', 'OperatingSystem', '', '');
insert into FilterField values ('Server', 'boolean', 'Computer', 'IsServer', '', '');
insert into FilterField values ('RAM', 'integer', 'Computer', 'RAM', '', '');
insert into FilterField values ('Last Seen', 'datetime', 'Computer', 'LastSeen', '', '');
insert into FilterField values ('Software', 'text', 'Software', 'Software.Name', 'select * from Software where {0}', '');
insert into FilterField values ('Collection', 'collection', '', '', '', '');
insert into FilterField values ('SQL', 'sql', '', '', '', '');
