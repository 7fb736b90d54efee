/*
 * Runs the main screen: it shows the first valid temporal mutation from ContentManager and wires
 * buttons to the gallery, the play groups and the menu. Present shows the menu button and, while
 * the base's DidShowHelpOnPresent is false, checks a startup message file in persistent storage.
 * That message is shown once per version, tracked by a PlayerPrefs flag. Refresh fills or hides
 * the mutation panel, and Reset clears the body text before the base reset.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALDELIA.Solvivia
{
    public class MainView : BaseView
    {
        public GameObject temporalMutationsGO;
        public TextMeshProUGUI temporalMutationSpecialOccasionText;
        public TextMeshProUGUI temporalMutationBodyText;

        public Button playGroupsButton;
        public Button cardGalleryButton;
        public Button menuButton;

        #region Lifecycle

        public void Awake()
        {
            temporalMutationsGO = transform.Find("Temporal mutations image").gameObject;
            temporalMutationSpecialOccasionText = transform.Find("Temporal mutations image/Special occasion text").GetComponent<TextMeshProUGUI>();
            temporalMutationBodyText = transform.Find("Temporal mutations image/Body text").GetComponent<TextMeshProUGUI>();

            playGroupsButton = transform.Find("Play groups button").GetComponent<Button>();
            cardGalleryButton = transform.Find("Gallery button").GetComponent<Button>();
            menuButton = transform.Find("Menu button").GetComponent<Button>();


            cardGalleryButton.onClick.SetListener(() =>
            {
                GeneralPresenter.I.PresentCardGallery();
            });
            
            playGroupsButton.onClick.SetListener(() =>
            {
                // The view is reset (body text cleared, hidden by default) before the groups are
                // presented.
                Reset();

                PlayPresenter.I.PresentAllGroups();
            });
            
            menuButton.onClick.SetListener(() =>
            {
                GeneralPresenter.I.PresentMainScreenMenu();
            });
        }

        #endregion

        #region Base overrides

        public override void Present()
        {
            base.Present();

            menuButton.gameObject.SetActive(true);

            if (!DidShowHelpOnPresent)
            {
                CheckForStartupMessage();
            }
        }

        public override void Refresh()
        {
            TemporalMutationRuntimeModel tmrm = null;
            try
            {
                // First throws when no mutation is valid or the list is null. The empty catch
                // turns either case into a null tmrm, which hides the panel.
                tmrm = ContentManager.I.temporalMutations.First(testTmrm => testTmrm.IsValid);
            }
            catch { }

            if (tmrm != null)
            {
                temporalMutationsGO.SetActive(true);

                // An empty special-occasion string hides its label instead of showing a blank
                // line.
                if (!string.IsNullOrEmpty(tmrm.TemporalMutationData.specialOccasion))
                {
                    temporalMutationSpecialOccasionText.gameObject.SetActive(true);
                    temporalMutationSpecialOccasionText.text = tmrm.TemporalMutationData.specialOccasion;
                }
                else
                {
                    temporalMutationSpecialOccasionText.gameObject.SetActive(false);
                }

                // The body goes through ProcessInlineIcons before it is shown.
                temporalMutationBodyText.text = tmrm.TemporalMutationData.body.ProcessInlineIcons();
            }
            else
            {
                temporalMutationsGO.SetActive(false);
            }
        }

        public override void Reset(bool hide = true)
        {
            temporalMutationBodyText.text = string.Empty;

            base.Reset(hide);
        }

        #endregion

        public void CheckForStartupMessage()
        {
            try
            {
                // The file "sm" holds "version|title|message". For example, "3|Welcome|Hello"
                // checks the key SMVER_3. While it is 0 the message is shown and the key is set to
                // 1, so later calls skip it. Fewer than three fields throws an index error, which
                // the catch swallows, and nothing is shown. Any text after a third '|' is dropped,
                // since only index 2 is used.
                string filePath = Path.Combine(Application.persistentDataPath, "sm");
                if (File.Exists(filePath))
                {
                    string[] smData = File.ReadAllText(filePath).Split('|');
                    string version = smData[0];
                    string title = smData[1];
                    string message = smData[2];

                    if (PlayerPrefs.GetInt($"SMVER_{version}", 0) == 0)
                    {
                        GeneralPresenter.I.PresentMessageOk(title, message);

                        PlayerPrefs.SetInt($"SMVER_{version}", 1);
                        PlayerPrefs.Save();
                    }
                }
            }
            catch { }
        }
    }
}
