/*
 * Shows a help overlay as a series of child frames named "Frame 0", "Frame 1" and so on, one step
 * per click, Escape, mouse release or touch. Present resets every frame and calls AdvanceFrame.
 * Each AdvanceFrame slides the shown frame out, slides the next one in and then locks input for
 * the animation time. ForceOn instead shows frame 0 at once with no animation. When no next frame
 * exists, the view closes and moves back under its original parent. While the overlay is open it
 * sits under the canvas root, so it draws on top.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace ZALDELIA {
    public class HelpView : BaseView {

        /// <summary>
        /// PlayerPrefs key set to 1 at the end of every step's interval, so even seeing the first
        /// frame marks the help as seen for NeedsFirstRun.
        /// </summary>
        public string helpKey;
        public Button buttonClickThrough;
        /// <summary>
        /// When false, NeedsFirstRun returns false whatever is stored under helpKey.
        /// </summary>
        public bool autoDisplay = true;
        /// <summary>
        /// Method name sent with SendMessageUpwards after closing; the view is back under its
        /// original parent by then, so that chain receives it.
        /// </summary>
        public string afterSeqSendMessageUpwards;

        /// <summary>
        /// _animDur is the length of each slide, each fade and the input lock that follows each
        /// step.
        /// </summary>
        private float _xTravel = 15f, _animDur = .5f;
        private Transform _origParent;
        /// <summary>
        /// Index of the next "Frame N" child to look up; it rises by one on each step.
        /// </summary>
        private int _frameNumber;
        /// <summary>
        /// Frame now shown, which the next step slides and fades out.
        /// </summary>
        private CanvasGroup _prevFrame;

        public bool Displaying {
            get;
            private set;
        }

        public bool Animating {
            get;
            private set;
        }

        public void Awake() {
            // Needs a direct child with exactly this name; otherwise Find returns null and
            // GetComponent throws.
            buttonClickThrough = transform.Find("Button click through").GetComponent<Button>();
            // A click on the overlay button and the mouse-up seen in Update can both reach
            // AdvanceFrame; the Animating guard drops the second call.
            buttonClickThrough.onClick.SetListener(() => {
                AdvanceFrame();
            });
            // Kept so that closing can return the view to its place in the hierarchy.
            _origParent = transform.parent;

            // Runs only once, so text set after Awake is not parsed.
            foreach (var item in GetComponentsInChildren<TMPro.TextMeshProUGUI>()) {
                if(item.text.Contains("[")) {
                    item.text = item.text.PlatformMessageParse();
                }
            }     
        }

        /// <summary>
        /// With frames 0 and 1, ForceOn shows frame 0 at full alpha at x 0 and leaves _frameNumber
        /// at 1, so the next step slides frame 0 out and frame 1 in.
        /// </summary>
        public void ForceOn() {
            if(Displaying) {
                return;
            }

            base.Present();
            Displaying = true;
            _frameNumber = 0;
            _prevFrame = null;
            // Only names Frame 0 through Frame childCount-1 are checked, and any missing number is
            // skipped.
            for (int i = 0; i < transform.childCount; i++) {
                Transform frame = transform.Find(string.Format("Frame {0}", i));
                if(frame != null) {
                    frame.GetComponent<CanvasGroup>().Hide();
                    // Prep for animation
                    frame.localPosition = new Vector3(-_xTravel, frame.localPosition.y, frame.localPosition.z);
                }
            }

            if(transform.parent == _origParent) {
                transform.SetParent(GameObject.Find(BaseAppManager.I.canvasRootPath).transform, true); // Move self to high-level to ensure on-top
                transform.SetAsLastSibling();
            }

            CanvasGroup nextFrame = null;
            if(transform.Find(string.Format("Frame {0}", _frameNumber))) {
                nextFrame = transform.Find(string.Format("Frame {0}", _frameNumber)).GetComponent<CanvasGroup>();
            }

            // Input stays locked for _animDur even though nothing is animating here.
            Animating = true;
            var seq = DOTween.Sequence();
            seq.AppendInterval(_animDur);
            seq.AppendCallback(() => {
                Animating = false;
                if(!string.IsNullOrEmpty(helpKey)) {
                    PlayerPrefs.SetInt(helpKey, 1);
                    PlayerPrefs.Save();
                } else {
                    Debug.LogWarning(string.Format("HelpView.helpKey for object {0} is empty.", gameObject.GetScenePath()));
                }
            });

            ViewStackManager.I.CurrentHelpView = this;
            this.CanvasGroup().TurnOn(); // Turn self on pre-anim
            this.CanvasGroup().alpha = 1f;
            if(nextFrame != null) {
                nextFrame.CanvasGroup().alpha = 1f; // Turn next on pre-anim
                nextFrame.transform.localPosition = new Vector3(0f, nextFrame.transform.localPosition.y, nextFrame.transform.localPosition.z);
            }

            _prevFrame = nextFrame;
            _frameNumber++;
        }

        /// <summary>
        /// Starts at frame 0, so AdvanceFrame also fades the whole view in.
        /// </summary>
        public override void Present() {
            if(Displaying) {
                return;
            }

            base.Present();
            Displaying = true;
            _frameNumber = 0;
            _prevFrame = null;
            // Every frame starts at x = -15, slides in to its place at 0 and leaves toward +15,
            // so a second showing slides in as the first did.
            for (int i = 0; i < transform.childCount; i++) {
                Transform frame = transform.Find(string.Format("Frame {0}", i));
                if(frame != null) {
                    frame.GetComponent<CanvasGroup>().Hide();
                    // Prep for animation
                    frame.localPosition = new Vector3(-_xTravel, frame.localPosition.y, frame.localPosition.z);
                }
            }

            AdvanceFrame();
        }

        /// <summary>
        /// With frames 0 to 2, calls from Present onward show 0, then 1, then 2; the fourth call
        /// finds no Frame 3, so it slides frame 2 out and closes. Any call made while Animating is
        /// true is ignored.
        /// </summary>
        public void AdvanceFrame() {
            if(Animating) {
                return;
            }

            if(transform.parent == _origParent) {
                transform.SetParent(GameObject.Find(BaseAppManager.I.canvasRootPath).transform, true); // Move self to high-level to ensure on-top
                transform.SetAsLastSibling();
            }

            CanvasGroup nextFrame = null;
            if(transform.Find(string.Format("Frame {0}", _frameNumber))) {
                nextFrame = transform.Find(string.Format("Frame {0}", _frameNumber)).GetComponent<CanvasGroup>();
            }

            Animating = true;
            var seq = DOTween.Sequence();
            seq.AppendInterval(_animDur);
            seq.AppendCallback(() => {
                Animating = false;
                if(!string.IsNullOrEmpty(helpKey)) {
                    PlayerPrefs.SetInt(helpKey, 1);
                    PlayerPrefs.Save();
                } else {
                    Debug.LogWarning(string.Format("HelpView.helpKey for object {0} is empty.", gameObject.GetScenePath()));
                }
            });

            // Only the first step fades the whole view, from 0 to 1.
            if(_frameNumber == 0) {
                ViewStackManager.I.CurrentHelpView = this;
                this.CanvasGroup().TurnOn(); // Turn self on pre-anim
                this.CanvasGroup().alpha = 0f;
                this.CanvasGroup().DOFade(1f, _animDur);
            }

            if(_prevFrame != null) { // Out
                _prevFrame.RectTransform().DOLocalMoveX(_xTravel, _animDur);
                _prevFrame.DOFade(0f, _animDur);
            }

            if(nextFrame != null) { // In
                nextFrame.RectTransform().DOLocalMoveX(0f, _animDur);
                nextFrame.DOFade(1f, _animDur);
            } else {
                // With no Frame 0, this stops the fade started just above, so the view stays at
                // alpha 0 until it closes.
                DOTween.Kill(this.CanvasGroup());
                var finalSeq = DOTween.Sequence();
                finalSeq.AppendInterval(_animDur);
                finalSeq.AppendCallback(() => {
                    ViewStackManager.I.CurrentHelpView = null;
                    Animating = false;
                    this.CanvasGroup().TurnOff();
                    // worldPositionStays is true, so the view keeps its on-screen position as it
                    // is moved back.
                    transform.SetParent(_origParent, true);
                    transform.SetAsLastSibling();
                    // Clearing this lets Present or ForceOn run again and stops Update from
                    // reacting.
                    Displaying = false;

                    if (!string.IsNullOrEmpty(afterSeqSendMessageUpwards)) {
                        gameObject.SendMessageUpwards(afterSeqSendMessageUpwards);
                    }
                });
            }        

            _prevFrame = nextFrame;
            _frameNumber++;
        }

        void Update() {
            if(!Displaying) { return; }
            // touchCount stays above zero for every frame a finger is down, but the Animating
            // guard allows at most one step per _animDur.
            if(Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.touchCount > 0) {
                AdvanceFrame();
            }
        }

        /// <summary>
        /// Returns true only when autoDisplay is set and helpKey holds no value or 0. It only warns
        /// about an empty key and still reads it.
        /// </summary>
        public bool NeedsFirstRun() {
            if(string.IsNullOrEmpty(helpKey)) {
                Debug.LogWarning(string.Format("HelpView.helpKey for object {0} is empty.", gameObject.GetScenePath()));
            }
            return autoDisplay && PlayerPrefs.GetInt(helpKey, 0) == 0;
        }
    }
}
