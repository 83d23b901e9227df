/*
 * Weather kinds that a weather effect starts and stops. Each subclass's execute sets the weather
 * tip, builds visuals under the battle canvas and sends EFFECT_NEXT so the effect chain continues.
 * stop undoes this by finding those objects again by name, so it needs an earlier execute of the
 * same weather. Timed weathers use named Timers, which stop cancels with Timer.stopTimer under the
 * same name. Heavy snow also changes game state: it raises degreeOfSnowBuried on explorers with
 * boxes while running and clears it in stop.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PELVABEX;

namespace WEATHER
{
    public class Weather
    {
        public enum CAUSE
        {
            BY_BUSTPOINT,
            BY_MATERIAL,
        }
        public Player player;
        public Weather() { }
        /// <summary>
        /// The base execute only sets a placeholder tip and, unlike every subclass here, does not
        /// send EFFECT_NEXT.
        /// </summary>
        public virtual void execute(ArrayList context) { updateNormalWeatherTip("啥天气"); }
        public virtual void stop(ArrayList context) { }
        public void nextEffect()
        {
            Director.Instance.Dispatcher.sendEvent(new Event(Event.EVENT.EFFECT_NEXT));
        }

        /// <summary>
        /// The animation is placed under the canvas at the given local offset with a 1/24 frame
        /// interval but is not played, so callers call play.
        /// </summary>
        public SpriteAnimation createEffect(string effectName, string path, bool loop, bool finisedToRemoved, Vector3 offset)
        {
            BattleSceneController controller = getBattleSceneController();
            SpriteAnimation sprite = SpriteAnimation.create(effectName, path, 1f / 24f);
            sprite.setParent(controller.canvas.transform);
            sprite.localPosition = offset;
            sprite.loop = loop;
            sprite.finishedToRemoved = finisedToRemoved;
            return sprite;
        }
        public BattleSceneController getBattleSceneController()
        {
            return Director.Instance.getActiveSceneController() as BattleSceneController;
        }
        public Battle getBattleMgr()
        {
            return Director.Instance.Center.at(DataCenter.TKEY.BATTLE) as Battle;
        }


        /// <summary>
        /// Both tip updates find the root object named Canvas and its WeatherTips child by name, so
        /// that hierarchy has to exist.
        /// </summary>
        public void updateNormalWeatherTip(string weatherName)
        {
            //首先获取你所需要改变的组件
            GameObject canvasNode = GameObject.Find("Canvas");
            GameObject weatherTip = canvasNode.transform.FindChild("WeatherTips").gameObject;
            GameObject textNode = weatherTip.transform.FindChild("normal").gameObject;
            textNode.GetComponent<Text>().text = weatherName;
        }
        public void updateCurseWeatherTip(string weatherName)
        {
            //首先获取你所需要改变的组件
            GameObject canvasNode = GameObject.Find("Canvas");
            GameObject weatherTip = canvasNode.transform.FindChild("WeatherTips").gameObject;
            GameObject textNode = weatherTip.transform.FindChild("curse").gameObject;
            // A null or empty name hides the curse label instead of showing blank text.
            if (null == weatherName || string.Empty == weatherName)
            {

                textNode.SetActive(false);
            }
            else
            {
                textNode.SetActive(true);
                textNode.GetComponent<Text>().text = weatherName;
            }
        }
        /// <summary>
        /// Returns row * col cell centres covering the screen, in coordinates centred on the
        /// screen, row by row from the top left. Cell sizes use integer division. For example, a
        /// 1000 by 600 screen with 30 rows and 10 columns gives 100 by 20 cells, the first centre
        /// at (-450, 290), and cell (i, j) at (-450 + 100j, 290 - 20i).
        /// </summary>
        public List<Vector3> initRandomContext(int row, int col)
        {
            List<Vector3> array = new List<Vector3>();
            int widht = Screen.width / col;
            int height = Screen.height / row;
            Vector3 startVec = new Vector3(-1 * Screen.width * 0.5f + widht * 0.5f, Screen.height * 0.5f - height * 0.5f, 0);
            for (int i = 0; i < row; i++)
            {
                float y = i * height;
                for (int j = 0; j < col; j++)
                {
                    array.Add(startVec + new Vector3(j * widht, y * -1, 0));
                }
            }
            return array;
        }
        public Vector3 randomOffset(List<Vector3> context)
        {
            int index = Tools.random(0, context.Count);
            return context[index];
        }
    }
    /// <summary>
    /// 晴天
    /// </summary>
    public sealed class Sunny : Weather
    {
        public Sunny() { }
        public override void execute(ArrayList context)
        {
            updateNormalWeatherTip("晴天");
            nextEffect();
        }
    }
    /// <summary>
    /// 烈日
    /// </summary>
    public sealed class ScorchingSun : Weather
    {
        /// <summary>
        /// Cap on children under WeatherPanel; smokeAnimation adds nothing once it is reached.
        /// </summary>
        private const int MAX_TOTAL = 7 * 3;
        public ScorchingSun() { }
        /// <summary>
        /// Stops the smoke timer, then removes every child of WeatherPanel, not only the smoke this
        /// weather added.
        /// </summary>
        public override void stop(ArrayList context)
        {
            Timer.stopTimer("ScorchingSun");
            BattleSceneController controller = getBattleSceneController();
            Transform parent = controller.canvas.transform.FindChild("WeatherPanel");
            parent.gameObject.removeAllChild();

        }
        public override void execute(ArrayList context)
        {

            updateNormalWeatherTip("烈日");
            // Each tick of the named timer calls smokeAnimation; EFFECT_NEXT is sent right after
            // the timer starts, without waiting for smoke.
            Timer timer = new Timer("ScorchingSun", 1f, true, delegate
            {
               smokeAnimation();
                
            });
            timer.start();
           nextEffect(); 
        }
        public void smokeAnimation()
        { 
            BattleSceneController controller = getBattleSceneController();
            Transform parent = controller.canvas.transform.FindChild("WeatherPanel");
            // The cap is checked once per tick before adding, so a tick that starts just under 21
            // children can end a little above it.
            if (parent.childCount >= MAX_TOTAL)
                return;
            string[] names = new string[] { "lr_yanwu1", "lr_yanwu2" };
            // total looping puffs are placed at random cells of a 30 by 10 screen grid; the clip
            // index relies on Tools.random(0, 2) returning 0 or 1 for the two-entry names array.
            int total = Tools.random(0, 2);
            List<Vector3> array = initRandomContext(30, 10);
            for (int i = 0; i < total; i++)
            {
                Vector3 offset = randomOffset(array);
                int index = Tools.random(0, 2);
                SpriteAnimation sprite = SpriteAnimation.create(names[index], "Animations/ScorchingSun/", 1f / 24f);
                sprite.setParent(parent);
                sprite.localPosition = offset;
                sprite.loop = true;
                sprite.play();
            }

        }


    }
    /// <summary>
    /// 大雨
    /// </summary>
    public sealed class HeavyRain : Weather
    {
        public HeavyRain() { }
        /// <summary>
        /// Expects the Rain child and its Particle System child created by execute.
        /// </summary>
        public override void stop(ArrayList context)
        {
            SoundManager.instance.stopSound(AppConfig.SOUND_RAIN);
            BattleSceneController controller = getBattleSceneController();
            GameObject rainNode = controller.canvas.transform.FindChild("Rain").gameObject;
            GameObject particle = rainNode.transform.FindChild("Particle System").gameObject;
            particle.GetComponent<ParticleSystem>().Stop();
            Object.Destroy(rainNode);
            

        }
        /// <summary>
        /// EFFECT_NEXT is sent first, before the sound and prefab are set up. The looped rain sound
        /// runs until stop. The particle renderer moves to the UI sorting layer at order 3 so it
        /// draws among the UI.
        /// </summary>
        public override void execute(ArrayList context)
        {
            this.nextEffect();
            SoundManager.instance.playSound(AppConfig.SOUND_RAIN, true);
            updateNormalWeatherTip("大雨");
            BattleSceneController controller = getBattleSceneController();
            GameObject node = Tools.loadPrefab("Prefabs/Rain", "Rain", controller.canvas.transform);
            GameObject particle = node.transform.FindChild("Particle System").gameObject;
            Renderer particleRenderer = particle.GetComponent<ParticleSystem>().GetComponent<Renderer>();
            if (null != particleRenderer)
            {
                particleRenderer.sortingLayerName = AppConfig.SORT_LAYER_UI;
                particleRenderer.sortingOrder = 3;
            }
        }


    }
    /// <summary>
    /// 大雪
    /// </summary>
    public sealed class HeavySnow : Weather
    {
        public HeavySnow() { }
        public override void stop(ArrayList context)
        {
            Timer.stopTimer("HeavySnow");
            BattleSceneController controller = getBattleSceneController();
            GameObject node = controller.canvas.transform.FindChild("Snow").gameObject;
            node.GetComponent<ParticleSystem>().Stop();
            Object.Destroy(node);

            Battle battle = getBattleMgr();
            foreach (Player player in battle.gamePlayers)
            {
                foreach (Explorer explorer in player.roles)
                {
                    // Only explorers with a box and some snow are reset, and their box overlay is
                    // cleared by passing nulls to staticStatusChanged.
                    if (!explorer.hasTreasureBox() || explorer.degreeOfSnowBuried <= 0) continue;
                    explorer.degreeOfSnowBuried = 0;
                    GameObject boxNode = controller.treasureBoxOfExplorer(explorer);
                    if (null != boxNode)
                    {
                        boxNode.GetComponent<TreasureBox>().staticStatusChanged(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// The snow particles use the UI sorting layer at order 1, and the named timer runs update
        /// on each tick until stop cancels it.
        /// </summary>
        public override void execute(ArrayList context)
        {

            updateNormalWeatherTip("大雪");
            BattleSceneController controller = getBattleSceneController();
            GameObject node = Tools.loadPrefab("Prefabs/Snow", "Snow", controller.canvas.transform);
            node.transform.localPosition = new Vector3(0, 705, 0);
            Renderer renderer = node.GetComponent<ParticleSystem>().GetComponent<Renderer>();
            if (null != renderer)
            {
                renderer.sortingLayerName = AppConfig.SORT_LAYER_UI;
                renderer.sortingOrder = 1;
            }
            Timer timer = new Timer("HeavySnow", 1f, true, delegate
            {
                update();
            });
            timer.start();
            this.nextEffect();
        }
        private void update()
        {
            BattleSceneController controller = getBattleSceneController();
            Battle battle = getBattleMgr();
            foreach (Player player in battle.gamePlayers)
            {
                foreach (Explorer explorer in player.roles)
                {
                    // Explorers without a box, holding an umbrella from UmbrellaEffect, or already
                    // at degree 4 are skipped.
                    if (!explorer.hasTreasureBox() || explorer.equipType == Explorer.EQUIP_BY_CARD.UMBRELLA || explorer.degreeOfSnowBuried >= 4) continue;
                    int random = Tools.random(0, 100) + 1;
                    // The chance falls with depth: degree 0 gives percent 75, 1 gives 50, 2 gives
                    // 25 and 3 gives 0. random is at least 1 whenever Tools.random returns 0 or
                    // more, so no roll passes at degree 3 and this path stops there.
                    int percent = (int)((1f - (explorer.degreeOfSnowBuried + 1) / 4f) * 100);
                    if (random > percent) continue;
                    explorer.degreeOfSnowBuried++;
                    GameObject boxNode = controller.treasureBoxOfExplorer(explorer);
                    if (null != boxNode)
                    {
                        // The box shows the xx_jixue status with _0 plus the new degree as suffix,
                        // so _01 after the first layer.
                        boxNode.GetComponent<TreasureBox>().staticStatusChanged("xx_jixue", "_0" + explorer.degreeOfSnowBuried.ToString());
                    }

                }

            }


        }
    }
    /// <summary>
    /// 台风
    /// </summary>
    public sealed class Typhoon : Weather
    {
        public Typhoon() { }
        /// <summary>
        /// The three wind bands are not destroyed at once. Looping is turned off and
        /// finishedToRemoved set, so each removes itself when its current cycle ends, while the
        /// particle object is destroyed immediately.
        /// </summary>
        public override void stop(ArrayList context)
        {
            BattleSceneController controller = getBattleSceneController();
            string[] nodeNames = new string[] { "topNode", "middleNode", "buttomNode" };
            foreach (string nodeName in nodeNames)
            {
                GameObject node = controller.canvas.transform.FindChild(nodeName).gameObject;
                SpriteAnimation ani = node.GetComponent<SpriteAnimation>();
                ani.loop = false;
                ani.finishedToRemoved = true;
            }
            GameObject windNode = controller.canvas.transform.FindChild("Typhoon").gameObject;
            windNode.GetComponent<ParticleSystem>().Stop();
            UnityEngine.Object.Destroy(windNode);

        }

        public override void execute(ArrayList context)
        {

            updateNormalWeatherTip("台风");
            BattleSceneController controller = getBattleSceneController();
            GameObject node = Tools.loadPrefab("Prefabs/Typhoon", "Typhoon", controller.canvas.transform);
            node.transform.localPosition = new Vector3(525, 60, 0);
            Renderer renderer = node.GetComponent <ParticleSystem> ().GetComponent<Renderer>();
            if (null != renderer)
            {
                renderer.sortingLayerName = AppConfig.SORT_LAYER_UI;
                renderer.sortingOrder = 1;
            }
            // The bands get fixed names so stop can find them; they sit at y 440, 0 and -440 and
            // loop until stop.
            SpriteAnimation topNode = createEffect("tf_beijinfengs", "Animations/Typhoon/", true, false, new Vector3(0, 440, 0));
            topNode.gameObject.name = "topNode";
            topNode.play();

            SpriteAnimation middleNode = createEffect("tf_beijinfengz", "Animations/Typhoon/", true, false, Vector3.zero);
            middleNode.gameObject.name = "middleNode";
            middleNode.play();

            SpriteAnimation buttomNode = createEffect("tf_beijinfengx", "Animations/Typhoon/", true, false, new Vector3(0, -440, 0));
            buttomNode.gameObject.name = "buttomNode";
            buttomNode.play();

            nextEffect();

        }
    }

}
