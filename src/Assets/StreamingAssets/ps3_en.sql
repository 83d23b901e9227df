-- The game's data tables, texts in English (DataCenter opens it as ps3_en.db).
BEGIN TRANSACTION;

-- loading and barrage tips (LoadingView, BarragePanel)
CREATE TABLE Tip(ID INTEGER PRIMARY KEY, description TEXT);
INSERT INTO Tip VALUES(1,'The bigger an explorer, the more treasure boxes they can explore.');
INSERT INTO Tip VALUES(2,'The weather changes how treasure boxes open in battle.');
INSERT INTO Tip VALUES(3,'When their mood is low, explorers speak their minds.');
INSERT INTO Tip VALUES(4,'Collect a chapter''s resources to unlock the next town.');
INSERT INTO Tip VALUES(5,'Beware of your opponent''s bomb cards!');

-- translations of the texts the code and views show (Localization.value): key is the Simplified text
CREATE TABLE Language(key TEXT PRIMARY KEY, ch_tw TEXT, en TEXT);
INSERT INTO Language VALUES('体格已满!','體格已滿!','The team is full!');
INSERT INTO Language VALUES('关闭','關閉','Off');
INSERT INTO Language VALUES('出售','出售','Sell');
INSERT INTO Language VALUES('出售失败','出售失敗','Sale failed');
INSERT INTO Language VALUES('出售成功','出售成功','Sold');
INSERT INTO Language VALUES('加载...','載入...','Loading...');
INSERT INTO Language VALUES('发现网络异常！','發現網路異常！','Network error!');
INSERT INTO Language VALUES('妖币不足!','妖幣不足!','Not enough demon coins!');
INSERT INTO Language VALUES('尚未获得!','尚未獲得!','Not obtained yet!');
INSERT INTO Language VALUES('已绑定','已綁定','Linked');
INSERT INTO Language VALUES('打开','打開','On');
INSERT INTO Language VALUES('数据错误','資料錯誤','Data error');
INSERT INTO Language VALUES('数量不足！','數量不足！','Not enough items!');
INSERT INTO Language VALUES('有新的版本内容更新啦!','有新的版本內容更新啦!','A new version is available!');
INSERT INTO Language VALUES('稍后重试!','稍後重試!','Please try again later!');
INSERT INTO Language VALUES('绑定','綁定','Link');
INSERT INTO Language VALUES('绑定中','綁定中','Linking...');
INSERT INTO Language VALUES('绑定失败','綁定失敗','Link failed');
INSERT INTO Language VALUES('绑定成功','綁定成功','Linked successfully');
INSERT INTO Language VALUES('绑定成功，需重新登陆','綁定成功，需重新登入','Linked, please log in again');
INSERT INTO Language VALUES('获得','獲得','Obtained ');
INSERT INTO Language VALUES('表示愿意一起冒险','表示願意一起冒險',' wants to join the adventure');
INSERT INTO Language VALUES('购买','購買','Buy ');
INSERT INTO Language VALUES('购买失败','購買失敗','Purchase failed');
INSERT INTO Language VALUES('购买成功','購買成功','Purchased');
INSERT INTO Language VALUES('赠','贈','Bonus');
INSERT INTO Language VALUES('达成新成就！','達成新成就！','New achievement!');
INSERT INTO Language VALUES('返回将重置迷宫,确定返回?','返回將重置迷宮,確定返回?','Going back resets the maze. Go back?');
INSERT INTO Language VALUES('钱不够!','錢不夠!','Not enough money!');
INSERT INTO Language VALUES('钱不够','錢不夠','Not enough money');
INSERT INTO Language VALUES('钱不够！','錢不夠！','Not enough money!');
INSERT INTO Language VALUES('队伍是空的！','隊伍是空的！','The team is empty!');
INSERT INTO Language VALUES('队伍','隊伍','Team');
INSERT INTO Language VALUES('事件','事件','Events');
INSERT INTO Language VALUES('探险家','探險家','Explorers');
INSERT INTO Language VALUES('卡牌','卡牌','Cards');
INSERT INTO Language VALUES('领取','領取','Claim');
INSERT INTO Language VALUES('新手引导','新手引導','Tutorial');
INSERT INTO Language VALUES('制作团队','製作團隊','Credits');
INSERT INTO Language VALUES('给我们评分','給我們評分','Rate us');

-- chapters (Actor ChapterInfo): unlockResources = Ingredient ids needed to unlock the chapter, resources = Ingredient ids found in its dungeon, comma-separated (server)
CREATE TABLE Towns(ID INTEGER PRIMARY KEY, name TEXT, townName TEXT, townIcon TEXT, country INTEGER, weatherId INTEGER, unlockResources TEXT, resources TEXT);
INSERT INTO Towns VALUES(1,'Chapter 1: Misty Forest','Mistvale','pve_city_1',1,0,NULL,'100006,100009,100010');
INSERT INTO Towns VALUES(2,'Chapter 2: Scorching Desert','Sandhold','pve_city_2',2,1,'100006,100009,100010','100007,100008,100011');
INSERT INTO Towns VALUES(3,'Chapter 3: Stormy Coast','Rainport','pve_city_3',3,2,'100007,100008,100011','100012,100013');

-- explorers (Explorer): cards = Card ids of the explorer's fixed cards, comma-separated (server: fix_cards)
CREATE TABLE monster(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, spine TEXT, description TEXT, cards TEXT);
INSERT INTO monster VALUES(1001,'Ryan the Hunter','explorer_1001','explorer_1001','A hunter who tracks treasure through the forest.','101,109');
INSERT INTO monster VALUES(1002,'Mira the Apothecary','explorer_1002','explorer_1002','She brews potions from any herb.','102,111');
INSERT INTO monster VALUES(1003,'Buck the Miner','explorer_1003','explorer_1003','Strong enough to carry several boxes at once.','105,110');
INSERT INTO monster VALUES(1004,'Allen the Scholar','explorer_1004','explorer_1004','Well read, he sees through every trick.','104,113');
INSERT INTO monster VALUES(1005,'Kate the Thief','explorer_1005','explorer_1005','Quick hands, always after other people''s treasure.','107,108');
INSERT INTO monster VALUES(1006,'Roland the Knight','explorer_1006','explorer_1006','Clad in heavy armour, no storm stops him.','112,114');

-- cards (Card): targetType 1 = the opponent's side, targetNumber <= 0 = played without choosing a target
CREATE TABLE Card(CardID INTEGER PRIMARY KEY, name TEXT, icon TEXT, typeIcon TEXT, description TEXT, targetType INTEGER, targetNumber INTEGER);
INSERT INTO Card VALUES(101,'Key','tb_card_key','tb_cardtype_tool','Opens a treasure box at once.',0,1);
INSERT INTO Card VALUES(102,'Greed','tb_card_greed','tb_cardtype_tool','The next box you open scores double.',0,0);
INSERT INTO Card VALUES(103,'Threaten','tb_card_threaten','tb_cardtype_attack','Makes the opponent discard a card.',1,0);
INSERT INTO Card VALUES(104,'Peek','tb_card_peek','tb_cardtype_attack','Peek at the opponent''s hand.',1,0);
INSERT INTO Card VALUES(105,'Return','tb_card_return','tb_cardtype_tool','Takes back a box being explored.',0,1);
INSERT INTO Card VALUES(106,'Freeze','tb_card_frozen','tb_cardtype_attack','Freezes the opponent''s hand for a few seconds.',1,0);
INSERT INTO Card VALUES(107,'Heist','tb_card_heist','tb_cardtype_attack','Steals a card from the opponent''s hand.',1,0);
INSERT INTO Card VALUES(108,'Blind','tb_card_blind','tb_cardtype_attack','Blinds the opponent''s explorers for a while.',1,0);
INSERT INTO Card VALUES(109,'Bomb','tb_card_bomb','tb_cardtype_attack','Blows up one of the opponent''s boxes.',1,1);
INSERT INTO Card VALUES(110,'Torch','tb_card_torch','tb_cardtype_weather','Lights up a box and keeps the cold away.',0,1);
INSERT INTO Card VALUES(111,'Water Bag','tb_card_waterbag','tb_cardtype_weather','Cools an explorer down in the heat.',0,1);
INSERT INTO Card VALUES(112,'Umbrella','tb_card_umbrella','tb_cardtype_weather','Keeps the rain off an explorer.',0,1);
INSERT INTO Card VALUES(113,'Lightning Rod','tb_card_lightningrod','tb_cardtype_weather','Protects a box from lightning.',0,1);
INSERT INTO Card VALUES(114,'Windbreaker','tb_card_windbreaker','tb_cardtype_weather','Keeps an explorer from being blown away.',0,1);
INSERT INTO Card VALUES(115,'Poo','tb_card_poo','tb_cardtype_attack','Soils one of the opponent''s boxes.',1,1);
INSERT INTO Card VALUES(116,'Magic Wand','tb_card_magicwand','tb_cardtype_tool','Turns a card in hand into another card.',0,0);
INSERT INTO Card VALUES(117,'Lottery','tb_card_lottery','tb_cardtype_tool','Both sides win a prize.',0,0);

-- the effect (Effect.TYPE) of each card
CREATE TABLE Effect(EffectID INTEGER PRIMARY KEY, CardID INTEGER);
INSERT INTO Effect VALUES(2000,101);
INSERT INTO Effect VALUES(2001,102);
INSERT INTO Effect VALUES(2002,103);
INSERT INTO Effect VALUES(2003,104);
INSERT INTO Effect VALUES(2004,105);
INSERT INTO Effect VALUES(2006,106);
INSERT INTO Effect VALUES(2008,107);
INSERT INTO Effect VALUES(2009,108);
INSERT INTO Effect VALUES(2010,109);
INSERT INTO Effect VALUES(2011,110);
INSERT INTO Effect VALUES(2012,111);
INSERT INTO Effect VALUES(2013,112);
INSERT INTO Effect VALUES(2014,113);
INSERT INTO Effect VALUES(2015,114);
INSERT INTO Effect VALUES(2016,115);
INSERT INTO Effect VALUES(2028,116);
INSERT INTO Effect VALUES(2029,117);

-- equipment (Equipment): effect2 = groupID of the explorers that may wear it, 0 = any
CREATE TABLE Equipment(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, description TEXT, sellingRate INTEGER, effect2 INTEGER);
INSERT INTO Equipment VALUES(200001,'Leather Boots','equip_200001','Sturdy boots for long roads.',30,0);
INSERT INTO Equipment VALUES(200002,'Raincoat','equip_200002','A raincoat that keeps out heavy rain.',40,0);
INSERT INTO Equipment VALUES(200003,'Compass','equip_200003','Points the way even in the mist.',60,0);

-- ingredients (Ingredient, SelectionInfo): type 0 = special resource (chapter resources), shown with wayOfGain
CREATE TABLE Ingredient(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, description TEXT, sellingRate INTEGER, type INTEGER, wayOfGain TEXT);
INSERT INTO Ingredient VALUES(100001,'Herb','material_100001','A common herb used in potions.',5,1,NULL);
INSERT INTO Ingredient VALUES(100002,'Iron Ore','material_100002','A hard lump of ore.',8,1,NULL);
INSERT INTO Ingredient VALUES(100003,'Timber','material_100003','Sturdy wood.',4,1,NULL);
INSERT INTO Ingredient VALUES(100004,'Hide','material_100004','A soft animal hide.',6,1,NULL);
INSERT INTO Ingredient VALUES(100005,'Clear Water','material_100005','Clean spring water.',2,1,NULL);
INSERT INTO Ingredient VALUES(100006,'Glass Tube','material_100006','A tube of strange liquid.',10,0,'Found in the mazes of the Misty Forest');
INSERT INTO Ingredient VALUES(100007,'Monster Eye','material_100007','An eye that still moves.',10,0,'Found in the mazes of the Scorching Desert');
INSERT INTO Ingredient VALUES(100008,'Ancient Map','material_100008','A map marking the coast.',10,0,'Found in the mazes of the Scorching Desert');
INSERT INTO Ingredient VALUES(100009,'Mist Lotus','material_100009','A flower that blooms only in thick fog.',10,0,'Found in the mazes of the Misty Forest');
INSERT INTO Ingredient VALUES(100010,'Wolf Fang','material_100010','A tooth left by a forest wolf.',10,0,'Found in the mazes of the Misty Forest');
INSERT INTO Ingredient VALUES(100011,'Desert Rose','material_100011','A rose made of sand.',10,0,'Found in the mazes of the Scorching Desert');
INSERT INTO Ingredient VALUES(100012,'Pearl','material_100012','A pearl found by the sea.',10,0,'Found in the mazes of the Stormy Coast');
INSERT INTO Ingredient VALUES(100013,'Conch','material_100013','A conch that echoes the waves.',10,0,'Found in the mazes of the Stormy Coast');

-- potions (ID < 400000) and recipes (Medicament): a recipe's materials are Ingredient ids with amounts
CREATE TABLE Medicament(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, sellingRate INTEGER, description TEXT, materialID1 INTEGER, amount1 INTEGER, materialID2 INTEGER, amount2 INTEGER, materialID3 INTEGER, amount3 INTEGER);
INSERT INTO Medicament VALUES(300001,'Healing Potion','potion_300001',20,'Restores an explorer''s mood.',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(300002,'Stamina Potion','potion_300002',25,'Restores an explorer''s strength.',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(400001,'Healing Potion Recipe','recipe_400001',10,'Brews a healing potion from herbs and water.',100001,2,100005,1,NULL,NULL);
INSERT INTO Medicament VALUES(400002,'Stamina Potion Recipe','recipe_400002',12,'Brews a stamina potion from hide, ore and water.',100004,1,100002,1,100005,2);

-- dungeon events (Room, EventInfo): type 1 normal, 2 inevitable, 3 merchant, 4 function; resourceID = picture UI/PVE/Events/<id>
CREATE TABLE Event(eventID INTEGER PRIMARY KEY, chapterID INTEGER, type INTEGER, eventName TEXT, description TEXT, resourceID TEXT, selection1 TEXT, needBattle1 INTEGER, selection2 TEXT, needBattle2 INTEGER);
INSERT INTO Event VALUES(101,1,1,'Lost Caravan','A caravan has lost its way in the fog.','event_101','Help them',0,'Rob them',1);
INSERT INTO Event VALUES(102,1,2,'Collapsing Floor','The floor gives way beneath your feet.','event_102','Climb out',0,NULL,NULL);
INSERT INTO Event VALUES(103,1,3,'Wandering Merchant','A wandering merchant waves at you.','event_103','Trade',NULL,NULL,NULL);
INSERT INTO Event VALUES(104,1,4,'Mysterious Spring','Drinking from the spring lifts the mood.','event_104','Take a sip',0,'Leave',0);
INSERT INTO Event VALUES(201,2,1,'Desert Ruins','Ancient ruins rise from the sand.','event_201','Explore',0,'Wake the guardian',1);
INSERT INTO Event VALUES(202,2,3,'Oasis Bazaar','A busy bazaar by the oasis.','event_202','Trade',NULL,NULL,NULL);
INSERT INTO Event VALUES(301,3,1,'Shipwreck','A wrecked ship lies on the beach.','event_301','Search the hold',0,'Fight the pirates',1);
INSERT INTO Event VALUES(302,3,2,'Storm','A storm breaks out.','event_302','Shelter in a cave',0,NULL,NULL);

-- results of a selection (SelectionResult): ID = eventID, subID = selection; explorerId<i> (monster) says tip<i>-<j> min..max times
CREATE TABLE Result(ID INTEGER, subID INTEGER, description TEXT, explorerId1 INTEGER, "tip1-1" TEXT, "tip1-1min" INTEGER, "tip1-1max" INTEGER, "tip1-2" TEXT, explorerId2 INTEGER, "tip2-1" TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Result VALUES(101,1,'The caravan thanks you with some herbs.',1002,'Good deeds pay off!',1,2,'I can use these herbs.',1005,'How boring...');
INSERT INTO Result VALUES(101,2,'You grab the goods but anger the guards.',1005,'Nicely done!',1,3,NULL,1006,'This is no knightly deed.');
INSERT INTO Result VALUES(102,1,'You climb out with a glass tube found in the pit.',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,1,'The cool water lifts your mood.',1002,'This water makes good medicine!',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,2,'You leave the spring.',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,1,'You find an ancient map in the ruins.',1004,'An ancient sea chart!',1,2,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,2,'The guardian falls and leaves an eye behind.',1003,'Bring on the next one!',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,1,'You find some timber in the hold.',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,2,'The pirates are driven off.',1006,'For glory!',2,3,NULL,NULL,NULL);
INSERT INTO Result VALUES(302,1,'You wait out the storm in a cave.',NULL,NULL,NULL,NULL,NULL,NULL,NULL);

-- leaving a dungeon half way (SelectionResult from PVE_LEAVE_DUNGEON)
CREATE TABLE Halfway(ID INTEGER, subID INTEGER, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Halfway VALUES(1,1,'You leave the maze early with part of your loot.');
INSERT INTO Halfway VALUES(1,2,'Lost in the maze, you have to withdraw.');

-- what explorers think when the sanity (0-100) is between min and max (PVE.randomGetAMoodTips)
CREATE TABLE Mood(ID INTEGER PRIMARY KEY, min INTEGER, max INTEGER, tip TEXT);
INSERT INTO Mood VALUES(1,0,25,'I want to go home...');
INSERT INTO Mood VALUES(2,0,25,'I can''t take much more of this!');
INSERT INTO Mood VALUES(3,26,50,'I''m a bit tired, let''s rest.');

-- achievements (AchievementInfo): subID = the step of an achievement
CREATE TABLE Achievements(ID INTEGER, subID INTEGER, name TEXT, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Achievements VALUES(1,1,'Fledgling','Finish exploring the Misty Forest.');
INSERT INTO Achievements VALUES(1,2,'Desert Walker','Finish exploring the Scorching Desert.');
INSERT INTO Achievements VALUES(2,1,'Recruiter','Have 3 explorers.');
INSERT INTO Achievements VALUES(3,1,'First Victory','Win 1 battle.');
INSERT INTO Achievements VALUES(3,2,'Champion','Win 10 battles.');

-- small packs of the shop (PackInfo)
CREATE TABLE Pack(ID INTEGER PRIMARY KEY, name TEXT, description TEXT);
INSERT INTO Pack VALUES(1,'Starter Pack','Coins and demon coins to start your adventure.');
INSERT INTO Pack VALUES(2,'Monthly Card','Collect demon coins every day for 30 days.');
INSERT INTO Pack VALUES(3,'Explorer Pack','Plenty of coins and gas.');

-- the story of a chapter (ChapterStoryInfo): a spine (isSpine 1) or a picture UI/PVE/Events/<resource>
CREATE TABLE ChapterStory(ID INTEGER PRIMARY KEY, chapterID INTEGER, isSpine INTEGER, resource TEXT, description TEXT);
INSERT INTO ChapterStory VALUES(1,1,1,'explorer_1001','Ryan the hunter hears of treasure hidden in the Misty Forest.');
INSERT INTO ChapterStory VALUES(2,1,0,'event_101','In the fog he meets a lost caravan.');
INSERT INTO ChapterStory VALUES(3,1,1,'explorer_1002','Mira the apothecary decides to join him.');
INSERT INTO ChapterStory VALUES(4,1,0,'event_104','A spring deep in the forest shows the way.');
INSERT INTO ChapterStory VALUES(5,2,0,'event_201','Ancient ruins lie under the sand.');
INSERT INTO ChapterStory VALUES(6,2,1,'explorer_1004','Allen the scholar wants to unlock the ruins'' secrets.');
INSERT INTO ChapterStory VALUES(7,3,0,'event_301','A wreck lies stranded on the Stormy Coast.');
INSERT INTO ChapterStory VALUES(8,3,1,'explorer_1006','Roland the knight awaits them in Rainport.');
COMMIT;
