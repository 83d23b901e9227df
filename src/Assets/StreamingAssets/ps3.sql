-- The game's data tables, texts in Simplified Chinese (DataCenter opens it as ps3.db).
BEGIN TRANSACTION;

-- loading and barrage tips (LoadingView, BarragePanel)
CREATE TABLE Tip(ID INTEGER PRIMARY KEY, description TEXT);
INSERT INTO Tip VALUES(1,'探险者的体格越大，能探索的宝箱越多。');
INSERT INTO Tip VALUES(2,'天气会影响对战中宝箱的开启。');
INSERT INTO Tip VALUES(3,'心情过低时，探险者会说出内心独白。');
INSERT INTO Tip VALUES(4,'集齐章节资源就能解锁下一个城镇。');
INSERT INTO Tip VALUES(5,'小心对手的炸弹卡！');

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
INSERT INTO Towns VALUES(1,'第一章 迷雾森林','雾隐镇','pve_city_1',1,0,NULL,'100006,100009,100010');
INSERT INTO Towns VALUES(2,'第二章 烈日沙漠','黄沙城','pve_city_2',2,1,'100006,100009,100010','100007,100008,100011');
INSERT INTO Towns VALUES(3,'第三章 风暴海岸','雨港','pve_city_3',3,2,'100007,100008,100011','100012,100013');

-- explorers (Explorer): cards = Card ids of the explorer's fixed cards, comma-separated (server: fix_cards)
CREATE TABLE monster(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, spine TEXT, description TEXT, cards TEXT);
INSERT INTO monster VALUES(1001,'猎人莱恩','explorer_1001','explorer_1001','擅长在森林中追踪宝藏的猎人。','101,109');
INSERT INTO monster VALUES(1002,'药剂师米拉','explorer_1002','explorer_1002','能用草药调配各种药水。','102,111');
INSERT INTO monster VALUES(1003,'矿工巴克','explorer_1003','explorer_1003','力大无穷，一次能搬走好几个箱子。','105,110');
INSERT INTO monster VALUES(1004,'学者艾伦','explorer_1004','explorer_1004','博览群书，能看穿对手的把戏。','104,113');
INSERT INTO monster VALUES(1005,'盗贼凯特','explorer_1005','explorer_1005','手脚麻利，专偷别人的宝物。','107,108');
INSERT INTO monster VALUES(1006,'骑士罗兰','explorer_1006','explorer_1006','身披重甲，风雨无阻。','112,114');

-- cards (Card): targetType 1 = the opponent's side, targetNumber <= 0 = played without choosing a target
CREATE TABLE Card(CardID INTEGER PRIMARY KEY, name TEXT, icon TEXT, typeIcon TEXT, description TEXT, targetType INTEGER, targetNumber INTEGER);
INSERT INTO Card VALUES(101,'钥匙','tb_card_key','tb_cardtype_tool','立即打开一个宝箱。',0,1);
INSERT INTO Card VALUES(102,'贪婪','tb_card_greed','tb_cardtype_tool','下一个打开的宝箱分数翻倍。',0,0);
INSERT INTO Card VALUES(103,'威胁','tb_card_threaten','tb_cardtype_attack','威胁对手，令其丢弃一张手牌。',1,0);
INSERT INTO Card VALUES(104,'窥探','tb_card_peek','tb_cardtype_attack','偷看对手的手牌。',1,0);
INSERT INTO Card VALUES(105,'收回','tb_card_return','tb_cardtype_tool','收回一个正在探索的宝箱。',0,1);
INSERT INTO Card VALUES(106,'定格','tb_card_frozen','tb_cardtype_attack','冻结对手的手牌数秒。',1,0);
INSERT INTO Card VALUES(107,'抢夺','tb_card_heist','tb_cardtype_attack','从对手手中抢走一张牌。',1,0);
INSERT INTO Card VALUES(108,'冥顽','tb_card_blind','tb_cardtype_attack','令对手的探险者暂时失明。',1,0);
INSERT INTO Card VALUES(109,'炸弹','tb_card_bomb','tb_cardtype_attack','炸毁对手的一个宝箱。',1,1);
INSERT INTO Card VALUES(110,'火把','tb_card_torch','tb_cardtype_weather','照亮宝箱，抵御严寒。',0,1);
INSERT INTO Card VALUES(111,'水囊','tb_card_waterbag','tb_cardtype_weather','为探险者解暑。',0,1);
INSERT INTO Card VALUES(112,'雨伞','tb_card_umbrella','tb_cardtype_weather','为探险者遮挡雨水。',0,1);
INSERT INTO Card VALUES(113,'避雷针','tb_card_lightningrod','tb_cardtype_weather','保护宝箱免遭雷击。',0,1);
INSERT INTO Card VALUES(114,'防风外套','tb_card_windbreaker','tb_cardtype_weather','探险者不会被大风卷走。',0,1);
INSERT INTO Card VALUES(115,'便便','tb_card_poo','tb_cardtype_attack','弄脏对手的一个宝箱。',1,1);
INSERT INTO Card VALUES(116,'魔法杖','tb_card_magicwand','tb_cardtype_tool','把一张手牌变成另一张牌。',0,0);
INSERT INTO Card VALUES(117,'都有奖','tb_card_lottery','tb_cardtype_tool','双方各得一份奖励。',0,0);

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
INSERT INTO Equipment VALUES(200001,'皮靴','equip_200001','结实的皮靴，走远路也不怕。',30,0);
INSERT INTO Equipment VALUES(200002,'雨衣','equip_200002','挡得住大雨的雨衣。',40,0);
INSERT INTO Equipment VALUES(200003,'指南针','equip_200003','在迷雾中也能指明方向。',60,0);

-- ingredients (Ingredient, SelectionInfo): type 0 = special resource (chapter resources), shown with wayOfGain
CREATE TABLE Ingredient(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, description TEXT, sellingRate INTEGER, type INTEGER, wayOfGain TEXT);
INSERT INTO Ingredient VALUES(100001,'草药','material_100001','常见的草药，可以用来调配药水。',5,1,NULL);
INSERT INTO Ingredient VALUES(100002,'铁矿石','material_100002','坚硬的矿石。',8,1,NULL);
INSERT INTO Ingredient VALUES(100003,'木材','material_100003','结实的木头。',4,1,NULL);
INSERT INTO Ingredient VALUES(100004,'兽皮','material_100004','柔软的兽皮。',6,1,NULL);
INSERT INTO Ingredient VALUES(100005,'清水','material_100005','干净的泉水。',2,1,NULL);
INSERT INTO Ingredient VALUES(100006,'玻璃试管','material_100006','装着奇怪液体的试管。',10,0,'在迷雾森林的迷宫中获得');
INSERT INTO Ingredient VALUES(100007,'怪物眼球','material_100007','还在转动的眼球。',10,0,'在烈日沙漠的迷宫中获得');
INSERT INTO Ingredient VALUES(100008,'古老地图','material_100008','标着海岸的地图。',10,0,'在烈日沙漠的迷宫中获得');
INSERT INTO Ingredient VALUES(100009,'雾莲','material_100009','只在浓雾中开放的花。',10,0,'在迷雾森林的迷宫中获得');
INSERT INTO Ingredient VALUES(100010,'狼牙','material_100010','森林狼留下的牙齿。',10,0,'在迷雾森林的迷宫中获得');
INSERT INTO Ingredient VALUES(100011,'沙漠玫瑰','material_100011','沙子结成的玫瑰。',10,0,'在烈日沙漠的迷宫中获得');
INSERT INTO Ingredient VALUES(100012,'珍珠','material_100012','海边拾到的珍珠。',10,0,'在风暴海岸的迷宫中获得');
INSERT INTO Ingredient VALUES(100013,'海螺','material_100013','能听见海浪声的海螺。',10,0,'在风暴海岸的迷宫中获得');

-- potions (ID < 400000) and recipes (Medicament): a recipe's materials are Ingredient ids with amounts
CREATE TABLE Medicament(ID INTEGER PRIMARY KEY, name TEXT, icon TEXT, sellingRate INTEGER, description TEXT, materialID1 INTEGER, amount1 INTEGER, materialID2 INTEGER, amount2 INTEGER, materialID3 INTEGER, amount3 INTEGER);
INSERT INTO Medicament VALUES(300001,'治疗药水','potion_300001',20,'恢复探险者的心情。',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(300002,'体力药水','potion_300002',25,'恢复探险者的体力。',NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Medicament VALUES(400001,'治疗药水配方','recipe_400001',10,'用草药和清水调配治疗药水。',100001,2,100005,1,NULL,NULL);
INSERT INTO Medicament VALUES(400002,'体力药水配方','recipe_400002',12,'用兽皮、铁矿石和清水调配体力药水。',100004,1,100002,1,100005,2);

-- dungeon events (Room, EventInfo): type 1 normal, 2 inevitable, 3 merchant, 4 function; resourceID = picture UI/PVE/Events/<id>
CREATE TABLE Event(eventID INTEGER PRIMARY KEY, chapterID INTEGER, type INTEGER, eventName TEXT, description TEXT, resourceID TEXT, selection1 TEXT, needBattle1 INTEGER, selection2 TEXT, needBattle2 INTEGER);
INSERT INTO Event VALUES(101,1,1,'迷路的商队','一支商队在雾中迷了路。','event_101','帮助他们',0,'抢夺货物',1);
INSERT INTO Event VALUES(102,1,2,'塌陷的地板','脚下的地板突然塌陷了。','event_102','爬上来',0,NULL,NULL);
INSERT INTO Event VALUES(103,1,3,'流浪商人','一个流浪商人向你招手。','event_103','交易',NULL,NULL,NULL);
INSERT INTO Event VALUES(104,1,4,'神秘泉水','喝下泉水可以恢复心情。','event_104','喝一口',0,'离开',0);
INSERT INTO Event VALUES(201,2,1,'沙漠遗迹','黄沙下露出一座古老的遗迹。','event_201','进入探索',0,'唤醒守卫',1);
INSERT INTO Event VALUES(202,2,3,'绿洲集市','绿洲旁热闹的集市。','event_202','交易',NULL,NULL,NULL);
INSERT INTO Event VALUES(301,3,1,'沉船','海滩上搁浅着一艘沉船。','event_301','搜索船舱',0,'击退海盗',1);
INSERT INTO Event VALUES(302,3,2,'暴风雨','一场暴风雨突然来袭。','event_302','躲进山洞',0,NULL,NULL);

-- results of a selection (SelectionResult): ID = eventID, subID = selection; explorerId<i> (monster) says tip<i>-<j> min..max times
CREATE TABLE Result(ID INTEGER, subID INTEGER, description TEXT, explorerId1 INTEGER, "tip1-1" TEXT, "tip1-1min" INTEGER, "tip1-1max" INTEGER, "tip1-2" TEXT, explorerId2 INTEGER, "tip2-1" TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Result VALUES(101,1,'商队送给你一些草药作为谢礼。',1002,'好人有好报！',1,2,'这些草药正好用得上。',1005,'真无聊……');
INSERT INTO Result VALUES(101,2,'你抢到了货物，但惹怒了商队护卫。',1005,'干得漂亮！',1,3,NULL,1006,'这不是骑士所为。');
INSERT INTO Result VALUES(102,1,'你爬了上来，还在坑底捡到一根玻璃试管。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,1,'泉水清凉甘甜，心情变好了。',1002,'这泉水能入药！',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(104,2,'你离开了泉水。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,1,'你在遗迹中找到了一张古老的地图。',1004,'这是古代的航海图！',1,2,NULL,NULL,NULL);
INSERT INTO Result VALUES(201,2,'守卫被击败了，留下了一颗眼球。',1003,'再来一个！',1,1,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,1,'你在船舱里找到了一些木材。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);
INSERT INTO Result VALUES(301,2,'海盗被击退了。',1006,'为了荣耀！',2,3,NULL,NULL,NULL);
INSERT INTO Result VALUES(302,1,'你在山洞里躲过了暴风雨。',NULL,NULL,NULL,NULL,NULL,NULL,NULL);

-- leaving a dungeon half way (SelectionResult from PVE_LEAVE_DUNGEON)
CREATE TABLE Halfway(ID INTEGER, subID INTEGER, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Halfway VALUES(1,1,'你中途离开了迷宫，带走了一部分收获。');
INSERT INTO Halfway VALUES(1,2,'你在迷宫中迷失了方向，只好撤离。');

-- what explorers think when the sanity (0-100) is between min and max (PVE.randomGetAMoodTips)
CREATE TABLE Mood(ID INTEGER PRIMARY KEY, min INTEGER, max INTEGER, tip TEXT);
INSERT INTO Mood VALUES(1,0,25,'我好想回家……');
INSERT INTO Mood VALUES(2,0,25,'再这样下去我要崩溃了！');
INSERT INTO Mood VALUES(3,26,50,'有点累了，休息一下吧。');

-- achievements (AchievementInfo): subID = the step of an achievement
CREATE TABLE Achievements(ID INTEGER, subID INTEGER, name TEXT, description TEXT, PRIMARY KEY(ID, subID));
INSERT INTO Achievements VALUES(1,1,'初出茅庐','完成迷雾森林的探索。');
INSERT INTO Achievements VALUES(1,2,'沙漠行者','完成烈日沙漠的探索。');
INSERT INTO Achievements VALUES(2,1,'招兵买马','拥有3名探险者。');
INSERT INTO Achievements VALUES(3,1,'小试牛刀','赢得1场对战。');
INSERT INTO Achievements VALUES(3,2,'常胜将军','赢得10场对战。');

-- small packs of the shop (PackInfo)
CREATE TABLE Pack(ID INTEGER PRIMARY KEY, name TEXT, description TEXT);
INSERT INTO Pack VALUES(1,'新手礼包','金币和妖币，助你踏上冒险之路。');
INSERT INTO Pack VALUES(2,'月卡','30天内每天领取妖币。');
INSERT INTO Pack VALUES(3,'探险礼包','大量金币和燃气。');

-- the story of a chapter (ChapterStoryInfo): a spine (isSpine 1) or a picture UI/PVE/Events/<resource>
CREATE TABLE ChapterStory(ID INTEGER PRIMARY KEY, chapterID INTEGER, isSpine INTEGER, resource TEXT, description TEXT);
INSERT INTO ChapterStory VALUES(1,1,1,'explorer_1001','猎人莱恩听说迷雾森林里藏着宝藏。');
INSERT INTO ChapterStory VALUES(2,1,0,'event_101','他在雾中遇到了一支迷路的商队。');
INSERT INTO ChapterStory VALUES(3,1,1,'explorer_1002','药剂师米拉决定和他同行。');
INSERT INTO ChapterStory VALUES(4,1,0,'event_104','森林深处的泉水指引着方向。');
INSERT INTO ChapterStory VALUES(5,2,0,'event_201','黄沙之下埋着古老的遗迹。');
INSERT INTO ChapterStory VALUES(6,2,1,'explorer_1004','学者艾伦想解开遗迹的秘密。');
INSERT INTO ChapterStory VALUES(7,3,0,'event_301','一艘沉船搁浅在风暴海岸。');
INSERT INTO ChapterStory VALUES(8,3,1,'explorer_1006','骑士罗兰在雨港等待着他们。');
COMMIT;
