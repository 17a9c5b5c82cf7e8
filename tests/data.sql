-- Test data, loaded before the tests: two partners (dh, dc2) with an agent each, players p1, p2
-- of agent1 and q1 of agent2 on one game server (the game server stand-in on port 8095).
DELETE FROM houtai_config.transcfg; DELETE FROM houtai_config.serverlist; DELETE FROM houtai_config.agent;
DELETE FROM houtai_config.gamelist; DELETE FROM houtai_config.gamemode; DELETE FROM houtai_config.gamemodelang;
DELETE FROM houtai_account.agent_user; DELETE FROM houtai_account.agent_userwl; DELETE FROM houtai_account.agent_addscore2;
DELETE FROM houtai_account.gameaccount; DELETE FROM houtai_account.tousudata;
DELETE FROM houtai_game.a_data1; DELETE FROM houtai_game.data1; DELETE FROM houtai_game.data2; DELETE FROM houtai_game.a_run;
DELETE FROM houtai_game.gamecommand; DELETE FROM houtai_game.userdata11; DELETE FROM houtai_game.usercoindata; DELETE FROM houtai_game.gamerole;

INSERT houtai_config.transcfg (Dc, Currency, AES_KEY, AES_IV, GameList) VALUES
  ('dh', 'MYR', 'abcdefghijklmnop', '1234567890abcdef', 'L1'),
  ('dc2', 'IDR', 'ponmlkjihgfedcba', 'fedcba0987654321', 'L1');
INSERT houtai_config.serverlist VALUES
  (1, 'server=127.0.0.1;uid=houtai;pwd=houtai;database=houtai_game;Charset=utf8;SslMode=None;', 'MY', 'ws://127.0.0.1:8095/');
INSERT houtai_config.agent VALUES ('agent1', 'dh', 'MY', 'Malaysia'), ('agent2', 'dc2', 'MY', 'Indonesia');
INSERT houtai_config.gamelist VALUES ('L1', 1, 'http://img/slot_', 'Slot'), ('L1', 2, 'http://img/fish_', 'Fish');
INSERT houtai_config.gamemode VALUES (1, 'Slot', 'slot'), (2, 'Fish', 'fish'), (3, 'Free', 'free');
INSERT houtai_config.gamemodelang VALUES ('Slot', 'th', 'Sloto'), ('Fish', 'th', 'Pla');

INSERT houtai_account.agent_user VALUES
  ('p1', 'dh', 101, 'agent1', 'Malaysia', 'Player One'),
  ('p2', 'dh', 102, 'agent1', 'Indonesia', 'Player Two'),
  ('q1', 'dc2', 201, 'agent2', 'Indonesia', 'Q One');
INSERT houtai_account.agent_userwl VALUES (101, '2020-01-01', -30, 200, 12), (102, '2020-01-01', 15, 40, 3);
INSERT houtai_account.agent_addscore2 (orderid, PaAccount, ChildAccount, AddScore, PreScore, AfterScore, Time, remark) VALUES
  ('SN1', 'agent1', 'p1', 50, 100, 150, '2020-01-02 10:00:00', 'deposit'),
  ('SN2', 'agent1', 'p1', -20, 150, 130, '2020-01-03 10:00:00', 'withdraw');
INSERT houtai_account.gameaccount VALUES ('p1', '2099-01-01 00:00:00'), ('p2', '2000-01-01 00:00:00');

INSERT houtai_game.a_data1 VALUES (101, 'p1', 'agent1'), (102, 'p2', 'agent1'), (201, 'q1', 'agent2');
INSERT houtai_game.data1 VALUES
  (101, 'Fish', '2020-01-05 13:30:00', '10.1.2.3', 500, 1),
  (102, 'Slot', '2020-01-05 09:00:00', '10.1.2.4', 80, 0),
  (201, 'Slot', '2020-01-05 09:00:00', '10.1.2.5', 70, 1);
INSERT houtai_game.data2 VALUES (101, 1), (102, 0);
INSERT houtai_game.a_run VALUES (1, 0), (2, 1);
INSERT houtai_game.userdata11 VALUES (101, -12.5, 40, 7);
INSERT houtai_game.usercoindata VALUES (101, 12345), (102, 800);
INSERT houtai_game.gamerole VALUES (101, '2020-01-05 13:30:00', '2020-01-05 12:00:00', 'Malaysia');
