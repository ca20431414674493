/*
 * Exercises the plugin's menu patches by building bare menu hierarchies of named RectTransform
 * objects and buttons, then stepping the engine loop so the patched game code adds its options
 * button. Each test drives the options panel by clicking buttons, setting a slider or pressing
 * Escape. Results are read back from the UI by object name and label text, from the bound config
 * entries and from the saved config file. Each test binds the config entries it touches and resets
 * them in finally, because the plugin and its config outlive the test, and Cleanup steps once
 * after destroying so the objects are really gone.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace FenvoBex.Tests
{
    /// <summary>
    /// No shared state: each test builds and destroys its own objects in its own try/finally.
    /// </summary>
    public class MenuJobTests
    {
        /// <summary>
        /// Names of the button the plugin adds and the panel it opens, looked up by exact name.
        /// </summary>
        private const string OptionsButtonName = "BB_ModOptionsButton";
        private const string OptionsPanelName = "BB_ModOptionsPanel";

        [Fact]
        public void J02_MainMenuOptionsButtonOpensThePanelAndFlippingAnOptionSavesTheConfig()
        {
            // Binding the same section and key gives the entry the plugin reads, as the asserts on
            // its Value show.
            var woodFireColors = PluginHost.Plugin.Config.Bind("Features", "WoodFireColors", true);
            FejdStartup menu = MainMenu("0.219.16", out GameObject canvas);
            try
            {
                Button options = FindButton(canvas, OptionsButtonName);
                Assert.Equal("FenvoBex Options", Text(options));
                // The panel is created under the canvas root, not under the menu list that holds
                // the button.
                options.onClick.Invoke();
                GameObject panel = canvas.transform.Find(OptionsPanelName).gameObject;

                Button wood = OptionValue(panel, "Wood Fire Colors");
                Assert.Equal("On", Text(wood));
                // One click flips the value, the label and the saved file at once, with no save
                // delay, unlike the brightness slider.
                wood.onClick.Invoke();
                Assert.Equal("Off", Text(wood));
                Assert.False(woodFireColors.Value);
                Assert.Contains("WoodFireColors = false", File.ReadAllText(PluginHost.ConfigPath));

                // Done destroys the panel, and it is gone only after the next step.
                FindButton(panel, "Done").onClick.Invoke();
                EngineLoop.Step();
                Assert.Null(canvas.transform.Find(OptionsPanelName));
            }
            finally
            {
                woodFireColors.Value = true;
                Cleanup(menu.gameObject, canvas);
            }
        }

        [Fact]
        public void J02_InGameReloadOptionsAreLockedAndEscOnCloseAndHideCloseOnlyThePanel()
        {
            var hoes = PluginHost.Plugin.Config.Bind("Features", "CustomHoes", true);
            // An in-game menu whose entry list gets the options button after the first step.
            GameObject canvas = new GameObject("GUI", typeof(RectTransform), typeof(Canvas));
            GameObject root = Child(canvas.transform, "Menu");
            GameObject entries = Child(root.transform, "MenuEntries");
            MakeButton(entries.transform, "Settings");
            Menu menu = new GameObject("Menu").AddComponent<Menu>();
            menu.m_root = root;
            menu.menuEntriesParent = entries.GetComponent<RectTransform>();
            try
            {
                // This step lets the plugin add its button to the entries before the menu is
                // shown.
                EngineLoop.Step();
                menu.Show();
                Button options = FindButton(entries, OptionsButtonName);

                options.onClick.Invoke();
                Button hoeValue = OptionValue(canvas.transform.Find(OptionsPanelName).gameObject, "2. Custom Hoes & Hømmer");
                // An option that needs a reload shows its value with a note and cannot be clicked
                // in game, so the entry stays true.
                Assert.Equal("On (Change in Main Menu)", Text(hoeValue));
                Assert.False(hoeValue.interactable);
                Assert.True(hoes.Value);

                // Escape is held for one step and released on the next; it must close the panel
                // and leave the menu open.
                Input.SetKey(KeyCode.Escape, true);
                EngineLoop.Step();
                Input.SetKey(KeyCode.Escape, false);
                EngineLoop.Step();
                Assert.Null(canvas.transform.Find(OptionsPanelName));
                Assert.True(Menu.IsActive());

                // While the panel is open, each of the menu's two close paths must close only the
                // panel.
                foreach (System.Action close in new System.Action[] { menu.OnClose, menu.Hide })
                {
                    options.onClick.Invoke();
                    Assert.NotNull(canvas.transform.Find(OptionsPanelName));
                    close();
                    EngineLoop.Step();
                    Assert.Null(canvas.transform.Find(OptionsPanelName));
                    Assert.True(Menu.IsActive());
                }

                // With no panel open, OnClose closes the menu itself.
                menu.OnClose();
                Assert.False(Menu.IsActive());
            }
            finally
            {
                Cleanup(menu.gameObject, canvas);
            }
        }

        [Fact]
        public void J03_BrightnessScalesTheGameCameraExposure()
        {
            var brightness = PluginHost.Plugin.Config.Bind("Visuals", "BrightnessPercent", 100);
            // Only the camera carrying CameraEffects is scaled: 150 percent gives 1.5 there, while
            // the other camera keeps 1 (compared to 4 decimal places).
            GameObject gameCamera = new GameObject("Main Camera", typeof(Camera), typeof(CameraEffects));
            GameObject otherCamera = new GameObject("Other Camera", typeof(Camera));
            try
            {
                brightness.Value = 150;
                Assert.Equal(1.5f, PreparedExposure(gameCamera), 4);
                Assert.Equal(1f, PreparedExposure(otherCamera), 4);
            }
            finally
            {
                brightness.Value = 100;
                Cleanup(gameCamera, otherCamera);
            }
        }

        [Fact]
        public void J03_BrightnessSliderShowsThePercentClampsAndSavesAfterTheDelay()
        {
            var brightness = PluginHost.Plugin.Config.Bind("Visuals", "BrightnessPercent", 100);
            FejdStartup menu = MainMenu("0.219.16", out GameObject canvas);
            try
            {
                FindButton(canvas, OptionsButtonName).onClick.Invoke();
                Transform row = Row(canvas.transform.Find(OptionsPanelName).gameObject, "Brightness");
                Slider slider = row.Find("Slider").GetComponent<Slider>();
                TMP_Text value = row.Find("Value").GetComponent<TMP_Text>();
                Assert.Equal(100f, slider.value);
                Assert.Equal("100%", value.text);

                // 250 is clamped to the 200 maximum and the label follows at once, but the file
                // keeps 100 until a second of engine time has run.
                slider.value = 250f;
                Assert.Equal(200, brightness.Value);
                Assert.Equal("200%", value.text);
                Assert.Contains("BrightnessPercent = 100", File.ReadAllText(PluginHost.ConfigPath));
                EngineLoop.RunFor(1f);
                Assert.Contains("BrightnessPercent = 200", File.ReadAllText(PluginHost.ConfigPath));

                // 20 is clamped up to the 50 minimum; Reset then returns to 100, and the delayed
                // save writes it.
                slider.value = 20f;
                Assert.Equal(50, brightness.Value);
                row.Find("Reset").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(100, brightness.Value);
                Assert.Equal("100%", value.text);
                EngineLoop.RunFor(1f);
                Assert.Contains("BrightnessPercent = 100", File.ReadAllText(PluginHost.ConfigPath));
            }
            finally
            {
                brightness.Value = 100;
                Cleanup(menu.gameObject, canvas);
            }
        }

        [Fact]
        public void J04_MainMenuVersionLabelCarriesThePluginVersionOnce()
        {
            FejdStartup menu = MainMenu("0.219.16", out GameObject canvas);
            try
            {
                // The plugin line is added below the game's version; running Start again must
                // leave the label unchanged, not add a second line.
                Assert.Equal("0.219.16\nFenvoBex v1.2.15", menu.m_versionLabel.text);
                typeof(FejdStartup).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);
                Assert.Equal("0.219.16\nFenvoBex v1.2.15", menu.m_versionLabel.text);
            }
            finally
            {
                Cleanup(menu.gameObject, canvas);
            }
        }

        [Fact]
        public void J05_TutorialAndKnownTextsCarryTheCompendiumTopicOnce()
        {
            Tutorial tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            Player player = new GameObject("Player").AddComponent<Player>();
            try
            {
                // The plugin's entry is the only tutorial text, with a non-empty topic and the
                // built-in body.
                Tutorial.TutorialText text = Assert.Single(tutorial.m_texts);
                Assert.False(string.IsNullOrEmpty(text.m_topic));
                Assert.StartsWith("<color=orange>Overview</color>", text.m_text);
                Assert.Contains("/addpin", text.m_text);
                // Running Awake again must not add a duplicate.
                typeof(Tutorial).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tutorial, null);
                Assert.Single(tutorial.m_texts);

                // The player knows exactly one text, keyed by the same topic and holding the same
                // body.
                var known = Assert.Single(player.GetKnownTexts());
                Assert.Equal(text.m_topic, known.Key);
                Assert.Equal(text.m_text, known.Value);
            }
            finally
            {
                Cleanup(tutorial.gameObject, player.gameObject);
            }
        }

        [Fact]
        public void J05_CompendiumTextComesFromTheMarkdownBesideThePluginElseTheBuiltInText()
        {
            // The loader and the file name constant are both private, so they are reached through
            // reflection; GetRawConstantValue reads the const.
            MethodInfo load = typeof(FenvoBexPlugin).GetMethod("LoadFenvoBexCompendiumText", BindingFlags.Static | BindingFlags.NonPublic);
            string fileName = (string)typeof(FenvoBexPlugin).GetField("FenvoBexCompendiumMarkdownFileName", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue();
            string folder = Path.Combine(Path.GetDirectoryName(typeof(FenvoBexPlugin).Assembly.Location), "Assets", "Compendium");
            string path = Path.Combine(folder, fileName);
            // No markdown file may already be present, so the first load gives the built-in text
            // and no existing file gets overwritten.
            Assert.False(File.Exists(path));
            string builtIn = (string)load.Invoke(null, null);
            Assert.StartsWith("<color=orange>Overview</color>", builtIn);

            // Remembered so finally removes the folder only if this test made it.
            bool createdFolder = !Directory.Exists(folder);
            Directory.CreateDirectory(folder);
            try
            {
                // Surrounding whitespace is trimmed and CRLF becomes LF, so this file loads as
                // "<color=orange>Mine</color>\nMy own notes.".
                File.WriteAllText(path, "\r\n  <color=orange>Mine</color>\r\nMy own notes.\r\n  ");
                Assert.Equal("<color=orange>Mine</color>\nMy own notes.", load.Invoke(null, null));
                // A file holding only whitespace falls back to the built-in text.
                File.WriteAllText(path, "  \r\n ");
                Assert.Equal(builtIn, load.Invoke(null, null));
            }
            finally
            {
                File.Delete(path);
                if (createdFolder)
                    Directory.Delete(folder);
            }
        }

        /// <summary>
        /// version is the label text before the plugin changes it; the final step lets the patched
        /// menu code add its button and version line.
        /// </summary>
        private static FejdStartup MainMenu(string version, out GameObject canvas)
        {
            canvas = new GameObject("GuiRoot", typeof(RectTransform), typeof(Canvas));
            GameObject menuList = Child(canvas.transform, "MenuList");
            MakeButton(menuList.transform, "Start game");
            MakeButton(menuList.transform, "Settings");
            FejdStartup startup = new GameObject("FejdStartup").AddComponent<FejdStartup>();
            startup.m_menuList = menuList;
            startup.m_versionLabel = Child(canvas.transform, "Version").AddComponent<TextMeshProUGUI>();
            startup.m_versionLabel.text = version;
            EngineLoop.Step();
            return startup;
        }

        private static float PreparedExposure(GameObject camera)
        {
            // Runs the post-processing color grading setup for the given camera on a fresh
            // material and reads back the exposure it writes.
            var grading = new ColorGradingComponent();
            grading.Init(new PostProcessingContext { camera = camera.GetComponent<Camera>() }, new ColorGradingModel());
            var uber = new Material((Shader)null);
            grading.Prepare(uber);
            return uber.GetFloat(Shader.PropertyToID("_ExposureEV"));
        }

        private static GameObject Child(Transform parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the child's local layout.
            child.transform.SetParent(parent, false);
            return child;
        }

        private static void MakeButton(Transform parent, string label)
        {
            GameObject button = Child(parent, label);
            button.AddComponent<Button>();
            // The label is a TextMeshPro child named Text, which Text() reads.
            Child(button.transform, "Text").AddComponent<TextMeshProUGUI>().text = label;
        }

        /// <summary>
        /// Single throws unless exactly one button has the name, so a duplicated options button
        /// fails the test; inactive buttons count too.
        /// </summary>
        private static Button FindButton(GameObject root, string name) =>
            root.GetComponentsInChildren<Button>(true).Single(button => button.name == name);

        /// <summary>
        /// A row is an OptionRow whose Label child shows the given text; Single again demands
        /// exactly one match.
        /// </summary>
        private static Transform Row(GameObject panel, string label) =>
            panel.GetComponentsInChildren<Transform>(true).Single(t => t.name == "OptionRow" && t.Find("Label").GetComponent<TMP_Text>().text == label);

        private static Button OptionValue(GameObject panel, string label) => Row(panel, label).Find("Value").GetComponent<Button>();

        /// <summary>
        /// The first TMP_Text below the component, inactive ones included.
        /// </summary>
        private static string Text(Component component) => component.GetComponentInChildren<TMP_Text>(true).text;

        private static void Cleanup(params GameObject[] objects)
        {
            // Object.Destroy only takes effect at the end of a frame, so one step removes the
            // objects before the next test runs.
            foreach (GameObject gameObject in objects)
                Object.Destroy(gameObject);
            EngineLoop.Step();
        }
    }
}
