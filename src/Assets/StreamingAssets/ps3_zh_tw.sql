-- The game's data tables, texts in Traditional Chinese (DataCenter opens it as ps3_zh_tw.db).
BEGIN TRANSACTION;

-- loading and barrage tips (LoadingView, BarragePanel)
CREATE TABLE Tip(ID INTEGER PRIMARY KEY, description TEXT);
INSERT INTO Tip VALUES(1,'探險者的體格越大，能探索的寶箱越多。');
INSERT INTO Tip VALUES(2,'天氣會影響對戰中寶箱的開啟。');
INSERT INTO Tip VALUES(3,'心情過低時，探險者會說出內心獨白。');
INSERT INTO Tip VALUES(4,'集齊章節資源就能解鎖下一個城鎮。');
INSERT INTO Tip VALUES(5,'小心對手的炸彈卡！');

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
INSERT INTO Towns VALUES(1,'第一章 迷霧森林','霧隱鎮','pve_city_1',1,0,NULL,'100006,100009,100010');
INSERT INTO Towns VALUES(2,'第二章 烈日沙漠','黃沙城','pve_city_2',2,1,'100006,100009,100010','100007,100008,100011');
INSERT INTO Towns VALUES(3,'第三章 風暴海岸','雨港','pve_city_3',3,2,'100007,100008,100011','100012,100013');

-- explorers (Explorer): cards = Card ids of the explorer's fixed cards, comma-separated (server: fix_cards)
CREATE TABLE monster(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, spine TEXT, description TEXT, cards TEXT);
INSERT INTO monster VALUES(1001,'獵人萊恩','explorer_1001','explorer_1001','擅長在森林中追蹤寶藏的獵人。','101,109');
INSERT INTO monster VALUES(1002,'藥劑師米拉','explorer_1002','explorer_1002','能用草藥調配各種藥水。','102,111');
INSERT INTO monster VALUES(1003,'礦工巴克','explorer_1003','explorer_1003','力大無窮，一次能搬走好幾個箱子。','105,110');
INSERT INTO monster VALUES(1004,'學者艾倫','explorer_1004','explorer_1004','博覽群書，能看穿對手的把戲。','104,113');
INSERT INTO monster VALUES(1005,'盜賊凱特','explorer_1005','explorer_1005','手腳麻利，專偷別人的寶物。','107,108');
INSERT INTO monster VALUES(1006,'騎士羅蘭','explorer_1006','explorer_1006','身披重甲，風雨無阻。','112,114');

-- cards (Card): targetType 1 = the opponent's side, targetNumber <= 0 = played without choosing a target
CREATE TABLE Card(CardID INTEGER PRIMARY KEY, name TEXT, icon TEXT, typeIcon TEXT, description TEXT, targetType INTEGER, targetNumber INTEGER);
INSERT INTO Card VALUES(101,'鑰匙','tb_card_key','tb_cardtype_tool','立即打開一個寶箱。',0,1);
INSERT INTO Card VALUES(102,'貪婪','tb_card_greed','tb_cardtype_tool','下一個打開的寶箱分數翻倍。',0,0);
INSERT INTO Card VALUES(103,'威脅','tb_card_threaten','tb_cardtype_attack','威脅對手，令其丟棄一張手牌。',1,0);
INSERT INTO Card VALUES(104,'窺探','tb_card_peek','tb_cardtype_attack','偷看對手的手牌。',1,0);
INSERT INTO Card VALUES(105,'收回','tb_card_return','tb_cardtype_tool','收回一個正在探索的寶箱。',0,1);
INSERT INTO Card VALUES(106,'定格','tb_card_frozen','tb_cardtype_attack','凍結對手的手牌數秒。',1,0);
INSERT INTO Card VALUES(107,'搶奪','tb_card_heist','tb_cardtype_attack','從對手手中搶走一張牌。',1,0);
INSERT INTO Card VALUES(108,'冥頑','tb_card_blind','tb_cardtype_attack','令對手的探險者暫時失明。',1,0);
INSERT INTO Card VALUES(109,'炸彈','tb_card_bomb','tb_cardtype_attack','炸毀對手的一個寶箱。',1,1);
INSERT INTO Card VALUES(110,'火把','tb_card_torch','tb_cardtype_weather','照亮寶箱，抵禦嚴寒。',0,1);
INSERT INTO Card VALUES(111,'水囊','tb_card_waterbag','tb_cardtype_weather','為探險者解暑。',0,1);
INSERT INTO Card VALUES(112,'雨傘','tb_card_umbrella','tb_cardtype_weather','為探險者遮擋雨水。',0,1);
INSERT INTO Card VALUES(113,'避雷針','tb_card_lightningrod','tb_cardtype_weather','保護寶箱免遭雷擊。',0,1);
INSERT INTO Card VALUES(114,'防風外套','tb_card_windbreaker','tb_cardtype_weather','探險者不會被大風捲走。',0,1);
INSERT INTO Card VALUES(115,'便便','tb_card_poo','tb_cardtype_attack','弄髒對手的一個寶箱。',1,1);
INSERT INTO Card VALUES(116,'魔法杖','tb_card_magicwand','tb_cardtype_tool','把一張手牌變成另一張牌。',0,0);
INSERT INTO Card VALUES(117,'都有獎','tb_card_lottery','tb_cardtype_tool','雙方各得一份獎勵。',0,0);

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
INSERT INTO Equipment VALUES(200001,'皮靴','equip_200001','結實的皮靴，走遠路也不怕。',30,0);
INSERT INTO Equipment VALUES(200002,'雨衣','equip_200002','擋得住大雨的雨衣。',40,0);
INSERT INTO Equipment VALUES(200003,'指南針','equip_200003','在迷霧中也能指明方向。',60,0);

-- ingredients (Ingredient, SelectionInfo): type 0 = special resource (chapter resources), shown with wayOfGain
CREATE TABLE Ingredient(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, description TEXT, sellingRate INTEGER, type INTEGER, wayOfGain TEXT);
INSERT INTO Ingredient VALUES(100001,'草藥','material_100001','常見的草藥，可以用來調配藥水。',5,1,NULL);
INSERT INTO Ingredient VALUES(100002,'鐵礦石','material_100002','堅硬的礦石。',8,1,NULL);
INSERT INTO Ingredient VALUES(100003,'木材','material_100003','結實的木頭。',4,1,NULL);
INSERT INTO Ingredient VALUES(100004,'獸皮','material_100004','柔軟的獸皮。',6,1,NULL);
INSERT INTO Ingredient VALUES(100005,'清水','material_100005','乾淨的泉水。',2,1,NULL);
INSERT INTO Ingredient VALUES(100006,'玻璃試管','material_100006','裝著奇怪液體的試管。',10,0,'在迷霧森林的迷宮中獲得');
INSERT INTO Ingredient VALUES(100007,'怪物眼球','material_100007','還在轉動的眼球。',10,0,'在烈日沙漠的迷宮中獲得');
INSERT INTO Ingredient VALUES(100008,'古老地圖','material_100008','標著海岸的地圖。',10,0,'在烈日沙漠的迷宮中獲得');
INSERT INTO Ingredient VALUES(100009,'霧蓮','material_100009','只在濃霧中開放的花。',10,0,'在迷霧森林的迷宮中獲得');
INSERT INTO Ingredient VALUES(100010,'狼牙','material_100010','森林狼留下的牙齒。',10,0,'在迷霧森林的迷宮中獲得');
INSERT INTO Ingredient VALUES(100011,'沙漠玫瑰','material_100011','沙子結成的玫瑰。',10,0,'在烈日沙漠的迷宮中獲得');
INSERT INTO Ingredient VALUES(100012,'珍珠','material_100012','海邊拾到的珍珠。',10,0,'在風暴海岸的迷宮中獲得');
INSERT INTO Ingredient VALUES(100013,'海螺','material_100013','能聽見海浪聲的海螺。',10,0,'在風暴海岸的迷宮中獲得');

-- potions (ID < 400000) and recipes (Medicament): a recipe's materials are Ingredient ids with amounts
CREATE TABLE Medicament(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, sellingRate INTEGER, description TEXT, materialID1 INTEGER, amount1 INTEGER, materialID2 INTEGER, amount2 INTEGER, materialID3 INTEGER, amount3 INTEGER);
INSERT INTO Medicament VALUES(300001,'治療藥水','potion_300001',20,'恢復探險者的心情。',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(300002,'體力藥水','potion_300002',25,'恢復探險者的體力。',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(400001,'治療藥水配方','recipe_400001',10,'用草藥和清水調配治療藥水。',100001,2,100005,1,NULL,NULL);
INSERT INTO Medicament VALUES(400002,'體力藥水配方','recipe_400002',12,'用獸皮、鐵礦石和清水調配體力藥水。',100004,1,100002,1,100005,2);

-- dungeon events (Room, EventInfo): type 1 normal, 2 inevitable, 3 merchant, 4 function; resourceID = picture UI/PVE/Events/<id>
CREATE TABLE Event(eventID INTEGER PRIMARY KEY, chapterID INTEGER, type INTEGER, eventName TEXT, description TEXT, resourceID TEXT, selection1 TEXT, needBattle1 INTEGER, selection2 TEXT, needBattle2 INTEGER);
INSERT INTO Event VALUES(101,1,1,'迷路的商隊','一支商隊在霧中迷了路。','event_101','幫助他們',0,'搶奪貨物',1);
INSERT INTO Event VALUES(102,1,2,'塌陷的地板','腳下的地板突然塌陷了。','event_102','爬上來',0,NULL,NULL);
INSERT INTO Event VALUES(103,1,3,'流浪商人','一個流浪商人向你招手。','event_103','交易',NULL,NULL,NULL);
INSERT INTO Event VALUES(104,1,4,'神秘泉水','喝下泉水可以恢復心情。','event_104','喝一口',0,'離開',0);
INSERT INTO Event VALUES(201,2,1,'沙漠遺跡','黃沙下露出一座古老的遺跡。','event_201','進入探索',0,'喚醒守衛',1);
INSERT INTO Event VALUES(202,2,3,'綠洲集市','綠洲旁熱鬧的集市。','event_202','交易',NULL,NULL,NULL);
INSERT INTO Event VALUES(301,3,1,'沉船','海灘上擱淺著一艘沉船。','event_301','搜索船艙',0,'擊退海盜',1);
INSERT INTO Event VALUES(302,3,2,'暴風雨','一場暴風雨突然來襲。','event_302','躲進山洞',0,NULL,NULL);

-- results of a selection (SelectionResult): ID = eventID, subID = selection; explorerId<i> (monster) says tip<i>-<j> min..max times
CREATE TABLE Result(ID INTEGER, subID INTEGER, description TEXT, explorerId1 INTEGER, "tip1-1" TEXT, "tip1-1min" INTEGER, "tip1-1max" INTEGER, "tip1-2" TEXT, explorerId2 INTEGER, "tip2-1" TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Result VALUES(101,1,'商隊送給你一些草藥作為謝禮。',1002,'好人有好報！',1,2,'這些草藥正好用得上。',1005,'真無聊……');
INSERT INTO Result VALUES(101,2,'你搶到了貨物，但惹怒了商隊護衛。',1005,'幹得漂亮！',1,3,NULL,1006,'這不是騎士所為。');
INSERT INTO Result VALUES(102,1,'你爬了上來，還在坑底撿到一根玻璃試管。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,1,'泉水清涼甘甜，心情變好了。',1002,'這泉水能入藥！',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,2,'你離開了泉水。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,1,'你在遺跡中找到了一張古老的地圖。',1004,'這是古代的航海圖！',1,2,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,2,'守衛被擊敗了，留下了一顆眼球。',1003,'再來一個！',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,1,'你在船艙裡找到了一些木材。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,2,'海盜被擊退了。',1006,'為了榮耀！',2,3,NULL,NULL,NULL);
INSERT INTO Result VALUES(302,1,'你在山洞裡躲過了暴風雨。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);

-- leaving a dungeon half way (SelectionResult from PVE_LEAVE_DUNGEON)
CREATE TABLE Halfway(ID INTEGER, subID INTEGER, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Halfway VALUES(1,1,'你中途離開了迷宮，帶走了一部分收穫。');
INSERT INTO Halfway VALUES(1,2,'你在迷宮中迷失了方向，只好撤離。');

-- what explorers think when the sanity (0-100) is between min and max (PVE.randomGetAMoodTips)
CREATE TABLE Mood(ID INTEGER PRIMARY KEY, min INTEGER, max INTEGER, tip TEXT);
INSERT INTO Mood VALUES(1,0,25,'我好想回家……');
INSERT INTO Mood VALUES(2,0,25,'再這樣下去我要崩潰了！');
INSERT INTO Mood VALUES(3,26,50,'有點累了，休息一下吧。');

-- achievements (AchievementInfo): subID = the step of an achievement
CREATE TABLE Achievements(ID INTEGER, subID INTEGER, name TEXT, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Achievements VALUES(1,1,'初出茅廬','完成迷霧森林的探索。');
INSERT INTO Achievements VALUES(1,2,'沙漠行者','完成烈日沙漠的探索。');
INSERT INTO Achievements VALUES(2,1,'招兵買馬','擁有3名探險者。');
INSERT INTO Achievements VALUES(3,1,'小試牛刀','贏得1場對戰。');
INSERT INTO Achievements VALUES(3,2,'常勝將軍','贏得10場對戰。');

-- small packs of the shop (PackInfo)
CREATE TABLE Pack(ID INTEGER PRIMARY KEY, name TEXT, description TEXT);
INSERT INTO Pack VALUES(1,'新手禮包','金幣和妖幣，助你踏上冒險之路。');
INSERT INTO Pack VALUES(2,'月卡','30天內每天領取妖幣。');
INSERT INTO Pack VALUES(3,'探險禮包','大量金幣和燃氣。');

-- the story of a chapter (ChapterStoryInfo): a spine (isSpine 1) or a picture UI/PVE/Events/<resource>
CREATE TABLE ChapterStory(ID INTEGER PRIMARY KEY, chapterID INTEGER, isSpine INTEGER, resource TEXT, description TEXT);
INSERT INTO ChapterStory VALUES(1,1,1,'explorer_1001','獵人萊恩聽說迷霧森林裡藏著寶藏。');
INSERT INTO ChapterStory VALUES(2,1,0,'event_101','他在霧中遇到了一支迷路的商隊。');
INSERT INTO ChapterStory VALUES(3,1,1,'explorer_1002','藥劑師米拉決定和他同行。');
INSERT INTO ChapterStory VALUES(4,1,0,'event_104','森林深處的泉水指引著方向。');
INSERT INTO ChapterStory VALUES(5,2,0,'event_201','黃沙之下埋著古老的遺跡。');
INSERT INTO ChapterStory VALUES(6,2,1,'explorer_1004','學者艾倫想解開遺跡的秘密。');
INSERT INTO ChapterStory VALUES(7,3,0,'event_301','一艘沉船擱淺在風暴海岸。');
INSERT INTO ChapterStory VALUES(8,3,1,'explorer_1006','騎士羅蘭在雨港等待著他們。');
COMMIT;
