-- Databases of the partner API: the config database (partners, game servers, agents, game lists,
-- modes), the account database (players and their transfers) and one game server's database.
CREATE DATABASE IF NOT EXISTS houtai_config CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS houtai_account CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS houtai_game CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'houtai'@'localhost' IDENTIFIED BY 'houtai';
CREATE USER IF NOT EXISTS 'houtai'@'127.0.0.1' IDENTIFIED BY 'houtai';
GRANT ALL ON houtai_config.* TO 'houtai'@'localhost', 'houtai'@'127.0.0.1';
GRANT ALL ON houtai_account.* TO 'houtai'@'localhost', 'houtai'@'127.0.0.1';
GRANT ALL ON houtai_game.* TO 'houtai'@'localhost', 'houtai'@'127.0.0.1';

USE houtai_config;
-- One row per partner (dc): the AES key and IV of its requests, its currency and game list.
CREATE TABLE transcfg (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Dc VARCHAR(32) NOT NULL UNIQUE,
  Currency VARCHAR(16),
  AES_KEY VARCHAR(32) NOT NULL,
  AES_IV VARCHAR(16) NOT NULL,
  GameList VARCHAR(32)
);
-- Game servers; the one whose CountryCode is an agent's serves that agent's players.
CREATE TABLE serverlist (
  ServerId INT PRIMARY KEY,
  GameConn VARCHAR(255) NOT NULL,
  CountryCode VARCHAR(16),
  ClientServiceUrl VARCHAR(255)
);
CREATE TABLE agent (
  Account VARCHAR(64) PRIMARY KEY,
  Dc VARCHAR(32),
  CountryCode VARCHAR(16),
  Country VARCHAR(32)
);
-- Games of each list that transcfg.GameList names; the icon is image + lang + ".png".
CREATE TABLE gamelist (
  ListName VARCHAR(32) NOT NULL,
  gType INT NOT NULL,
  image VARCHAR(255),
  name VARCHAR(64),
  PRIMARY KEY (ListName, gType)
);
-- Game modes: gType, name (as data1.NowMode holds it) and the prefix of the per-day record tables.
CREATE TABLE gamemode (
  gType INT PRIMARY KEY,
  Name VARCHAR(64) NOT NULL,
  TablePrefix VARCHAR(64) NOT NULL
);
CREATE TABLE gamemodelang (
  Name VARCHAR(64) NOT NULL,
  Lang VARCHAR(16) NOT NULL,
  Text VARCHAR(64) NOT NULL,
  PRIMARY KEY (Name, Lang)
);

USE houtai_account;
-- Players: Account is the partner's uid, PaDaiLi the parent agent, UserId the game database's id.
CREATE TABLE agent_user (
  Account VARCHAR(64) NOT NULL,
  Dc VARCHAR(32) NOT NULL,
  UserId BIGINT NOT NULL,
  PaDaiLi VARCHAR(64),
  Country VARCHAR(32),
  Name VARCHAR(64),
  PRIMARY KEY (Account, Dc)
);
-- Win/loss, bet and game count of a player for a past day.
CREATE TABLE agent_userwl (
  UserId BIGINT NOT NULL,
  Day DATE NOT NULL,
  WL DECIMAL(18,2),
  BetV DECIMAL(18,2),
  Count INT,
  PRIMARY KEY (UserId, Day)
);
-- Credit transfers between an agent and a player.
CREATE TABLE agent_addscore2 (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  orderid VARCHAR(64),
  PaAccount VARCHAR(64),
  ChildAccount VARCHAR(64),
  AddScore DECIMAL(18,2),
  PreScore DECIMAL(18,2),
  AfterScore DECIMAL(18,2),
  Time DATETIME,
  remark VARCHAR(255)
);
CREATE TABLE gameaccount (
  Account VARCHAR(64) PRIMARY KEY,
  KickTime DATETIME NULL
);
-- Suggestions: Account, Tel and GameError hold the form's Name, Email and Subject.
CREATE TABLE tousudata (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Account VARCHAR(64),
  Tel VARCHAR(128),
  GameError VARCHAR(255),
  Msg TEXT,
  Time DATETIME
);

USE houtai_game;
-- A game server's players by partner uid and parent agent.
CREATE TABLE a_data1 (
  Id BIGINT PRIMARY KEY,
  OpUID VARCHAR(64),
  OpParent VARCHAR(64)
);
CREATE TABLE data1 (
  Id BIGINT PRIMARY KEY,
  NowMode VARCHAR(64),
  LastLoginTime DATETIME,
  LastIp VARCHAR(64),
  Coin DECIMAL(18,2),
  Online TINYINT(1) NULL
);
CREATE TABLE data2 (
  Id BIGINT PRIMARY KEY,
  IgnoreWeiHu TINYINT(1) NULL
);
-- Maintenance flag of each game (Id is its gType).
CREATE TABLE a_run (
  Id INT PRIMARY KEY,
  IsWeiHu INT NOT NULL DEFAULT 0
);
-- Commands that the game server runs: ClassName names the command, Param is its JSON.
CREATE TABLE gamecommand (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  ClassName VARCHAR(255),
  Param TEXT,
  ScheduleTime DATETIME,
  Status INT
);
CREATE TABLE userdata11 (
  Id BIGINT PRIMARY KEY,
  WlTodayCoin DECIMAL(18,2),
  TodayChip2 DECIMAL(18,2),
  TodaySpins2 INT
);
CREATE TABLE usercoindata (
  Id BIGINT PRIMARY KEY,
  Coin DECIMAL(18,2)
);
CREATE TABLE gamerole (
  Id BIGINT PRIMARY KEY,
  LastLoginTime DATETIME,
  DisconnectTime DATETIME,
  Address VARCHAR(64)
);
-- The game server writes each mode's rounds of a day to <gamemode.TablePrefix><yyyyMMdd>:
-- UserId BIGINT, Time DATETIME, TotalD, GetCoin, Bet, BeginV DECIMAL, Des VARCHAR, Multiple INT,
-- Mode INT, Type INT, TransferId VARCHAR.
