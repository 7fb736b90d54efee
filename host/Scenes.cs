using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace SolviviaHost
{
    /// <summary>
    /// The scenes Unity would load, built in code: "start" (Bootstrap) and the main scene in its two
    /// portrait layouts, plus the Resources the code loads by path. The main scene holds the objects
    /// and components that the presenters, views, instances and managers look up, at their paths.
    /// </summary>
    public static class Scenes
    {
        public static void Register(string contentUrl, string authUrl, string apiKey)
        {
            // The "start" scene holds only Bootstrap. Its three flags say which layouts exist, and
            // only the two portrait main scenes below are registered, matching hasLandscape false.
            EngineHost.RegisterScene("start", () =>
            {
                var bootstrap = new GameObject("Bootstrap").AddComponent<Bootstrap>();
                bootstrap.hasPortrait = true;
                bootstrap.hasLargePortrait = true;
                bootstrap.hasLandscape = false;
            });
            EngineHost.RegisterScene("main_portrait", () => BuildMain(DisplayType.Portrait, contentUrl, authUrl, apiKey));
            EngineHost.RegisterScene("main_portrait_large", () => BuildMain(DisplayType.PortraitLarge, contentUrl, authUrl, apiKey));

            // This object is made at registration, outside any scene builder, and serves as the
            // source of the "Settings/Version Info" prefab.
            var versionInfo = new GameObject("Version Info");
            versionInfo.AddComponent<VersionInfo>().buildId = "1.0.0 (1)";
            EngineHost.RegisterResource("Settings/Version Info", EngineHost.MakePrefab(versionInfo));
            // Sprites loaded by path get a named blank, so Screen prints their name rather than a
            // size and an instance id.
            EngineHost.RegisterResource("Sprites/spr ui icon thumbs up 01", Blank("spr ui icon thumbs up 01"));
            EngineHost.RegisterResource("Sprites/spr ui icon thumbs down 01", Blank("spr ui icon thumbs down 01"));
        }

        static void BuildMain(DisplayType displayType, string contentUrl, string authUrl, string apiKey)
        {
            // Pool prefabs first: assets, in no scene.
            var poolables = new Poolable[]
            {
                Pool("Placeholder", PlaceholderPrefab(), 5),
                Pool("Card", CardPrefab(), 5),
                Pool("Card Header", CardHeaderPrefab(), 3),
                Pool("Mission", MissionPrefab(), 3),
                Pool("Chapter", ChapterPrefab(), 2),
                Pool("Group", GroupPrefab(), 3),
                Pool("Player Saint", PlayerSaintPrefab(), 3),
                Pool("Menu", MenuPrefab(), 5),
            };

            // Managers before the canvas, so UIManager is awake when ConfirmView registers with it.
            var managers = new GameObject("Managers").transform;

            var appManager = Go(managers, "App Manager").AddComponent<AppManager>();
            appManager.displayType = displayType;

            var contentManager = Go(managers, "Content Manager").AddComponent<ContentManager>();
            contentManager.contentUrl = contentUrl;
            // The three header and placeholder sprites are blanks named after their role; Screen
            // shows these names wherever an enabled Image uses them.
            contentManager.CardGallerySprite = Blank("Card gallery header");
            contentManager.CardSelectionSprite = Blank("Card selection header");
            contentManager.EmptyChapMissSprite = Blank("Empty chapter mission");

            var auth = Go(managers, "Firebase Authentication Manager").AddComponent<FirebaseAuthenticationManager>();
            auth.authUrl = authUrl;
            auth.apiKey = apiKey;

            Go(managers, "View Stack Manager").AddComponent<ViewStackManager>();
            // The pool manager receives the prefab list built above, each entry pairing a key with
            // a prefab and an amount.
            Go(managers, "Pool Manager").AddComponent<PoolManager>().poolableTypes = poolables;
            Go(managers, "UI Manager").AddComponent<UIManager>();
            Go(managers, "Frame Rate Manager").AddComponent<FrameRateManager>();
            Go(managers, "General Presenter").AddComponent<GeneralPresenter>();
            Go(managers, "Main Presenter").AddComponent<MainPresenter>();
            Go(managers, "Play Presenter").AddComponent<PlayPresenter>();

            // Sharing HostSession.CanvasName keeps this root findable by Resolve, which reads
            // relative paths as lying under it, and by Views.
            var canvas = new GameObject(HostSession.CanvasName).transform;
            // Build order fixes sibling order. Views lists children from last to first and stops
            // after "Background View", so the background, made first, is listed last and covers
            // nothing built here.
            BuildGeneralViews(canvas);
            BuildMainView(canvas);
            BuildPlayViews(canvas);
            // As the canvas's last child it is listed first whenever shown. Img sets no sprite, so
            // Screen prints only its view heading until a sprite is assigned.
            Img(canvas, "Startup image");
        }

        #region Views of GeneralPresenter

        static void BuildGeneralViews(Transform canvas)
        {
            var v = Go(canvas, "Background View").transform;
            Text(v, "Copyright text", "");
            v.gameObject.AddComponent<BackgroundView>();

            // As in every view below, all children are made before the view component is added, so
            // the tree is complete when the component arrives.
            v = Go(canvas, "Start View").transform;
            Btn(v, "Create account button", "Create account");
            Btn(v, "Login button", "Login");
            v.gameObject.AddComponent<StartView>();

            v = Go(canvas, "Create Account View").transform;
            // Img makes "Panel image" here; the field and button paths below reuse it through Go
            // instead of making a second object of that name.
            Img(v, "Panel image");
            Field(v, "Panel image/Email inputField");
            Field(v, "Panel image/Password inputField");
            Field(v, "Panel image/Password confirm inputField");
            // "Row null" is a plain object made by Go to hold the two buttons, so tap paths pass
            // through it, e.g. "Create Account View/Panel image/Row null/Ok button".
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/Ok button", "Create account");
            Btn(v, "Panel image/Forgot button", "Forgot password?");
            v.gameObject.AddComponent<CreateAccountView>();

            v = Go(canvas, "Login View").transform;
            Img(v, "Panel image");
            Field(v, "Panel image/Email inputField");
            Field(v, "Panel image/Password inputField");
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/Ok button", "Login");
            Btn(v, "Panel image/Forgot button", "Forgot password?");
            v.gameObject.AddComponent<LoginView>();

            v = Go(canvas, "Forgot Login View").transform;
            Img(v, "Panel image");
            Field(v, "Panel image/Email inputField");
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/Ok button", "Send");
            v.gameObject.AddComponent<ForgotLoginView>();

            v = Go(canvas, "Overlay View").transform;
            // Without a label this button gets no Text child, so Screen prints its path with
            // nothing after it.
            Btn(v, "Background button");
            Img(v, "Loading wheel image");
            Text(v, "Loading message text", "");
            Text(v, "Interact message text", "");
            Img(v, "Loading grey image");
            Img(v, "Loading image");
            Text(v, "Load percentage text", "");
            Text(v, "Copyright text", "");
            v.gameObject.AddComponent<OverlayView>();

            v = Go(canvas, "Confirm View").transform;
            Img(v, "Panel image");
            Text(v, "Panel image/Title text", "");
            Text(v, "Panel image/Message text", "");
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/No button", "No");
            // This adds an Image on a child named "Image"; the No button's own Image lives on the
            // button object itself.
            Img(v, "Panel image/Row null/No button/Image");
            Btn(v, "Panel image/Row null/Yes button", "Yes");
            Img(v, "Panel image/Row null/Yes button/Image");
            Btn(v, "Panel image/Row null/Ok button", "Ok");
            v.gameObject.AddComponent<ConfirmView>();

            v = Go(canvas, "Generic Search View").transform;
            Img(v, "Header image");
            Text(v, "Layout/Message", "");
            Field(v, "Layout/Search input");
            Btn(v, "Layout/Collapse button", "Collapse");
            // The pickers call AsyncPopulate after InitializeListView, so this list waits for it.
            var list = ListView<CardListView>(v, "Layout/ScrollRect null");
            // The waiting image is made active, given its "Loading..." text, then switched off.
            // While inactive it is skipped by Screen, and Resolve reaches it only as an inactive
            // fallback.
            var waiting = Img(v, "Layout/Waiting image").gameObject;
            Text(waiting.transform, "Text", "Loading...");
            waiting.SetActive(false);
            // useWaitingOverlay and waitingGO hand this object to the list view.
            list.useWaitingOverlay = true;
            list.waitingGO = waiting;
            Btn(v, "Back button", "Back");
            Btn(v, "Menu button", "Menu");
            v.gameObject.AddComponent<GenericSearchView>();

            v = Go(canvas, "Card Examine View").transform;
            Btn(v, "Background button");
            Img(v, "Card face image");
            // The amount text sits two levels under the card face, inside the plain "Amount null"
            // object.
            Text(v, "Card face image/Amount null/Amount text", "");
            Btn(v, "Menu button", "Menu");
            Btn(v, "Switch sides button", "Switch sides");
            Btn(v, "Back button", "Back");
            Help(v, "Card Examine Help View", "HELP_CardExamine",
                "[Tap|Click] Switch sides, or swipe across the card, to see its other side.",
                "In a saint's deck the number of copies shows under the card. Back returns to the list.");
            v.gameObject.AddComponent<CardExamineView>();

            v = Go(canvas, "Menu View").transform;
            // The CanvasGroup lets BlockingGroup refuse taps on this button when it is at zero
            // alpha, not interactable or not blocking raycasts. At zero alpha, Shown also hides it
            // from Screen.
            Btn(v, "Background button").gameObject.AddComponent<CanvasGroup>();
            Btn(v, "Shift null/Back button", "Back");
            Text(v, "Shift null/App info text", "");
            Img(v, "Shift null/Menu options null/Horz line null");
            Text(v, "Shift null/User email text", "");
            v.gameObject.AddComponent<MenuView>();

            v = Go(canvas, "Quick Reference View").transform;
            Btn(v, "PDF button", "PDF");
            Img(v, "Panel image");
            // The text sits under "Contents", not "Contents null", so Node prints it as an
            // ordinary text line rather than as list rows.
            Go(v, "Panel image/ScrollRect").AddComponent<ScrollRect>();
            Text(v, "Panel image/ScrollRect/Contents/Quick reference text", "");
            Btn(v, "Menu button", "Menu");
            Btn(v, "Back button", "Back");
            v.gameObject.AddComponent<QuickReferenceView>();
        }

        #endregion

        #region View of MainPresenter

        static void BuildMainView(Transform canvas)
        {
            var v = Go(canvas, "Main View").transform;
            Img(v, "Temporal mutations image");
            Text(v, "Temporal mutations image/Special occasion text", "");
            Text(v, "Temporal mutations image/Body text", "");
            Btn(v, "Play groups button", "Play groups");
            Btn(v, "Gallery button", "Gallery");
            Btn(v, "Menu button", "Menu");
            // Two tips give this help view the frames "Frame 0" and "Frame 1".
            Help(v, "Main Help View", "HELP_Main",
                "Play groups keeps your groups, their missions and your saints' decks. [Tap|Click] to go on.",
                "Gallery shows every card. The Menu holds the quick reference and this help.");
            v.gameObject.AddComponent<MainView>();
        }

        #endregion

        #region Views of PlayPresenter

        static void BuildPlayViews(Transform canvas)
        {
            var v = Go(canvas, "All Groups View").transform;
            Btn(v, "Add group button", "Add group");
            Btn(v, "Join group button", "Join group");
            // ListView adds the "Contents null" child, whose shown children Screen prints as rows
            // with "#N" on each row name, even when there is only one.
            ListView<BaseListView>(v, "Groups null");
            Btn(v, "Back button", "Back");
            Btn(v, "Gallery button", "Gallery");
            Btn(v, "Menu button", "Menu");
            Help(v, "All Groups Help View", "HELP_AllGroups",
                "Add group makes a new group with its own share key. Join group uses a friend's key.",
                "Slide a group open with its edit button to leave it.");
            v.gameObject.AddComponent<AllGroupsView>();

            v = Go(canvas, "Join Group View").transform;
            Img(v, "Panel image");
            Field(v, "Panel image/Share key inputField");
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/Ok button", "Join");
            v.gameObject.AddComponent<JoinGroupView>();

            v = Go(canvas, "Group View").transform;
            Btn(v, "Edit name button", "Edit name");
            Text(v, "Group name text", "");
            Text(v, "Share key text", "");
            Btn(v, "Add saint button", "Add saint");
            // A label-less button on the splash image. Screen folds its non-button descendants,
            // the chapter and mission texts, into its label, while the nested buttons get their
            // own lines.
            Btn(v, "Group splash image");
            Btn(v, "Group splash image/Select chapter button", "Select chapter");
            Text(v, "Group splash image/Chapter text", "");
            // As on the Menu View, the CanvasGroup lets BlockingGroup refuse taps on this button
            // when it is faded out or switched off.
            Btn(v, "Group splash image/Select mission button", "Select mission").gameObject.AddComponent<CanvasGroup>();
            Text(v, "Group splash image/Mission text", "");
            Btn(v, "Group splash image/Mission result button", "Mission result").gameObject.AddComponent<CanvasGroup>();
            // Img on the button's "Image" child gives it a separate Image; Screen lists it only
            // once a sprite is set.
            Img(v, "Group splash image/Mission result button/Image");
            ListView<BaseListView>(v, "Saints null");
            Btn(v, "Back button", "Back");
            Btn(v, "Gallery button", "Gallery");
            Btn(v, "Menu button", "Menu");
            Help(v, "Group Help View", "HELP_Group",
                "Select a chapter, then a mission, and record its result when you finish.",
                "Add saint picks a saint card for a new player saint. Share the key so friends can join.");
            v.gameObject.AddComponent<GroupView>();

            v = Go(canvas, "Edit Name View").transform;
            Img(v, "Panel image");
            Field(v, "Panel image/Display name inputField");
            Btn(v, "Panel image/Row null/Cancel button", "Cancel");
            Btn(v, "Panel image/Row null/Ok button", "Ok");
            v.gameObject.AddComponent<EditNameView>();

            v = Go(canvas, "Player Saint View").transform;
            Text(v, "Saint name text", "");
            Text(v, "Saint profession text", "");
            Btn(v, "Edit cards button", "Edit cards");
            Img(v, "Saint info image");
            Img(v, "Saint info image/Saint image");
            // Img made "Saint image" just above, so Go reuses it and this label-less button sits
            // on its child "Image".
            Btn(v, "Saint info image/Saint image/Image");
            // Each of the four stat slots gets the same four objects, e.g. "Saint info image/Stat
            // left image/Die face image/Die image", sixteen in all.
            foreach (string stat in new[] { "Stat upper image", "Stat left image", "Stat right image", "Stat lower image" })
            {
                Img(v, "Saint info image/" + stat);
                Text(v, "Saint info image/" + stat + "/Attribute name text", "");
                Img(v, "Saint info image/" + stat + "/Die face image");
                Img(v, "Saint info image/" + stat + "/Die face image/Die image");
            }
            ListView<CardListView>(v, "Cards null");
            Btn(v, "Back button", "Back");
            Btn(v, "Gallery button", "Gallery");
            Btn(v, "Menu button", "Menu");
            Help(v, "Player Saint Help View", "HELP_PlayerSaint",
                "Your saint's stats and deck. [Tap|Click] the saint's picture to examine its card.",
                "Edit cards adds and removes cards; slide a card in the deck to delete it.");
            var saintView = v.gameObject.AddComponent<PlayerSaintView>();
            // Six named blank sprites, s1 to s6, one for each die face name from "Die 1" to "Die
            // 6".
            saintView.s1 = Blank("Die 1");
            saintView.s2 = Blank("Die 2");
            saintView.s3 = Blank("Die 3");
            saintView.s4 = Blank("Die 4");
            saintView.s5 = Blank("Die 5");
            saintView.s6 = Blank("Die 6");
        }

        #endregion

        #region Pool prefabs

        static GameObject PlaceholderPrefab()
        {
            // Unlike the other prefabs, the placeholder gets no Row root, so it has no Image or
            // Button. Its minimum height is 0.
            var go = new GameObject("Placeholder");
            go.AddComponent<Placeholder>();
            return Prefab(go, 0f);
        }

        static GameObject CardPrefab()
        {
            // Cards slide open, so their root also gets a Mask.
            var go = Row("Card", true);
            // The delete button starts inactive, so Screen skips it and a tap on it reports "not
            // active".
            Btn(go.transform, "Delete card button", "Delete").gameObject.SetActive(false);
            Img(go.transform, "Background image");
            Text(go.transform, "Background image/Card name text", "");
            Text(go.transform, "Background image/Card type text", "");
            Text(go.transform, "Background image/Card set text", "");
            // This "-" button is a different object from "Delete card button" above. It sits under
            // the background image, next to the texts.
            Btn(go.transform, "Background image/Delete button", "-");
            EditButton(go.transform);
            var card = go.AddComponent<CardInstance>();
            card.menuSprite = Blank("Menu icon");
            card.cancelSprite = Blank("Cancel icon");
            card.addSprite = Blank("Add icon");
            // Minimum heights per row prefab: card 80, card header 60, mission and chapter 140,
            // group 120, player saint 100, menu 60.
            return Prefab(go, 80f);
        }

        static GameObject CardHeaderPrefab()
        {
            var go = Row("Card Header", false);
            Img(go.transform, "Background image");
            Img(go.transform, "Background image/Arrow image");
            Text(go.transform, "Background image/Header name text", "");
            go.AddComponent<CardHeaderInstance>();
            return Prefab(go, 60f);
        }

        static GameObject MissionPrefab()
        {
            var go = Row("Mission", false);
            Text(go.transform, "Mission name text", "");
            Text(go.transform, "Mission info text", "");
            Btn(go.transform, "Edit button", "Select");
            go.AddComponent<MissionInstance>();
            return Prefab(go, 140f);
        }

        static GameObject ChapterPrefab()
        {
            var go = Row("Chapter", false);
            Text(go.transform, "Chapter name text", "");
            Text(go.transform, "Chapter info text", "");
            go.AddComponent<ChapterInstance>();
            return Prefab(go, 140f);
        }

        static GameObject GroupPrefab()
        {
            var go = Row("Group", true);
            // Like the card's delete button, the leave button starts inactive.
            Btn(go.transform, "Leave group button", "Leave").gameObject.SetActive(false);
            Img(go.transform, "Background image");
            Text(go.transform, "Background image/Group name text", "");
            Text(go.transform, "Background image/Player names text", "");
            Text(go.transform, "Background image/Mission info text", "");
            EditButton(go.transform);
            var group = go.AddComponent<GroupInstance>();
            group.menuSprite = Blank("Menu icon");
            group.cancelSprite = Blank("Cancel icon");
            return Prefab(go, 120f);
        }

        static GameObject PlayerSaintPrefab()
        {
            var go = Row("Player Saint", true);
            // "Retrire" is the name the code looks up.
            Btn(go.transform, "Retrire saint button", "Retire").gameObject.SetActive(false);
            Img(go.transform, "Background image");
            Text(go.transform, "Background image/Saint name text", "");
            Text(go.transform, "Background image/Info text", "");
            EditButton(go.transform);
            var saint = go.AddComponent<PlayerSaintInstance>();
            saint.menuSprite = Blank("Menu icon");
            saint.cancelSprite = Blank("Cancel icon");
            return Prefab(go, 100f);
        }

        static GameObject MenuPrefab()
        {
            var go = Row("Menu", false);
            Text(go.transform, "Text", "");
            go.AddComponent<MenuInstance>();
            return Prefab(go, 60f);
        }

        /// <summary>
        /// Root of a row prefab: a button over an Image; rows that slide open also clip with a Mask.
        /// </summary>
        static GameObject Row(string name, bool slides)
        {
            // The row root is both the pooled object and its own tap target. Screen lists its path
            // inside the row's "[tap: ...]" list.
            var go = new GameObject(name);
            var image = go.AddComponent<Image>();
            // Setting the button's image makes the row's own Image its target graphic.
            go.AddComponent<Button>().image = image;
            if (slides) { go.AddComponent<Mask>(); }
            return go;
        }

        static void EditButton(Transform row)
        {
            // A label-less button with two nested Images, the icon innermost; cards, groups and
            // player saints share this layout.
            Btn(row, "Background image/Edit button");
            Img(row, "Background image/Edit button/Edit button bg image");
            Img(row, "Background image/Edit button/Edit button bg image/Edit icon");
        }

        static GameObject Prefab(GameObject go, float minHeight)
        {
            // GetComponent must find a LayoutElement already on go, otherwise this line throws.
            // Each caller adds its instance component before calling Prefab.
            go.GetComponent<LayoutElement>().minHeight = minHeight;
            return EngineHost.MakePrefab(go);
        }

        static Poolable Pool(string key, GameObject prefab, int amount)
        {
            // Pool key, prefab and amount go to PoolManager through the poolableTypes array set in
            // BuildMain.
            return new Poolable { key = key, prefab = prefab, amountToSpawn = amount };
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The object at path under parent, made with its missing parents (plain objects).
        /// </summary>
        static GameObject Go(Transform parent, string path)
        {
            // Each part is looked up among direct children with Transform.Find, and a missing one
            // is created. For example, "Panel image/Row null/Ok button" makes up to three objects
            // and reuses any that already exist. With duplicate names, Find returns the first
            // match, so a second object of the same name can't be reached this way.
            foreach (string part in path.Split('/'))
            {
                Transform child = parent.Find(part);
                if (child == null)
                {
                    child = new GameObject(part).transform;
                    // worldPositionStays false keeps the new object's local transform values as
                    // made rather than adjusting them to hold its world position under the parent.
                    child.SetParent(parent, false);
                }
                parent = child;
            }
            return parent.gameObject;
        }

        static Image Img(Transform parent, string path)
        {
            // The Image gets no sprite, so Screen lists no image line for it until code assigns
            // one.
            return Go(parent, path).AddComponent<Image>();
        }

        static TextMeshProUGUI Text(Transform parent, string path, string text)
        {
            var tmp = Go(parent, path).AddComponent<TextMeshProUGUI>();
            // An empty text adds no line to Screen; Node and CollectTexts both skip empty strings.
            tmp.text = text;
            return tmp;
        }

        /// <summary>
        /// A button over an Image, with its label in a "Text" child when it has one.
        /// </summary>
        static Button Btn(Transform parent, string path, string label = null)
        {
            var go = Go(parent, path);
            var image = go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            button.image = image;
            // The label lives in a "Text" child, which Screen collects as the button's label
            // rather than as a separate text line.
            if (label != null) { Text(go.transform, "Text", label); }
            return button;
        }

        static TMP_InputField Field(Transform parent, string path)
        {
            var go = Go(parent, path);
            // The field also gets an Image. Screen prints the field's current text on one "input"
            // line and does not descend into its children.
            go.AddComponent<Image>();
            return go.AddComponent<TMP_InputField>();
        }

        /// <summary>
        /// A list (Image, Mask, ScrollRect, CanvasGroup by its required components) with its
        /// "Contents null" child.
        /// </summary>
        static T ListView<T>(Transform parent, string path) where T : BaseListView
        {
            var go = Go(parent, path);
            // The list's rows are later placed under this child; only a child with exactly this
            // name is printed as rows.
            Go(go.transform, "Contents null");
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A HelpView: a full-size "Button click through" and one "Frame N" (CanvasGroup, tip text)
        /// per tip.
        /// </summary>
        static HelpView Help(Transform view, string name, string helpKey, params string[] tips)
        {
            var go = Go(view, name);
            Btn(go.transform, "Button click through");
            for (int i = 0; i < tips.Length; i++)
            {
                // Frames are numbered from 0 in tip order, each with its own CanvasGroup, so Shown
                // hides a frame whose alpha is zero.
                var frame = Img(go.transform, "Frame " + i);
                frame.gameObject.AddComponent<CanvasGroup>();
                Text(frame.transform, "Text", tips[i]);
            }
            var help = go.AddComponent<HelpView>();
            // helpKey tells each HelpView apart, e.g. "HELP_Main" or "HELP_Group".
            help.helpKey = helpKey;
            return help;
        }

        /// <summary>
        /// Art is not rebuilt: a named sprite over a small blank texture.
        /// </summary>
        static Sprite Blank(string name)
        {
            // Each call makes a fresh 4x4 texture, so no two blanks share one. The rect covers the
            // whole texture and the pivot is its centre.
            var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        #endregion
    }
}
