/*
 * Drives one skill button on the HUD: the icon, level text, a radial cooldown overlay with a
 * counter, an oom overlay with a mana label, queue and target markers, and a plus button. Callers
 * push state through properties, and each setter turns the matching child objects on or off; most
 * setters act only when the value changes. Awake saves the icon's material for the inactive look
 * and forces IsOOM off. Start subscribes to the game-end event, which disables the plus button,
 * and shows the controller icon only for pad input.
 */
using Assets;
using Assets.game;
using Assets._Shop;
using UnityEngine;

namespace _GUI._Daikon.HUD.Item {
    public class SkillHUDItem : MonoBehaviour {
        #region Fields

        /// <summary>
        /// The slot is -1 until a caller assigns one.
        /// </summary>
        private int slot = -1;
        /// <summary>
        /// It starts true, which matches the hidden cooldown overlay. The setter returns early when
        /// the value does not change.
        /// </summary>
        private bool activable = true;
        private Skill skill;
        private float cooldownFill;
        private int cooldownCount;
        private int mana;
        private bool isOMM;
        private bool isActive;
        private int levelValue;

        public SkillHUDItemType type;

        public UnityEngine.Shader shaderInactive;
        /// <summary>
        /// Awake captures this from the icon's RenderMaterial, or from Material if there is no
        /// RenderMaterial. IsActive puts it back when the item goes inactive.
        /// </summary>
        private UnityEngine.Material materialInactive;

        public dfTextureSprite icon;
        public dfButton iconButton;
        public dfLabel level;
        public dfButton target;
        public dfButton queue;
        public dfButton plus;
        public dfTextureSprite plusTutorialSupport;

        public GameObject plusParticles;
        public dfRadialSprite cooldown;
        public dfLabel cooldownLabel;
        public dfSprite oom;
        public dfLabel oomLabel;

        public dfSprite controllerIcon;

        #endregion

        public void Start() {
            // The game-end subscription only happens when controllerIcon is assigned, so items
            // without one keep the plus button enabled after the game ends.
            if (controllerIcon != null) {
                if (GameManager.instance != null) {
                    GameManager.instance.onGameEndEvent += DeactivatePlusIcon;
                }
                
                if (InputManager.InputType == InputType.Pad) {
                    controllerIcon.Show();
                }
                else {
                    controllerIcon.Hide();
                }
            }
        }

        private void DeactivatePlusIcon(Assets._Client.Team winTeam, float arg2) {
            plus.Disable();
        }


        /// <summary>
        /// Removing a handler that was never added has no effect, so this also runs when Start
        /// skipped the subscription.
        /// </summary>
        void OnDestroy() {
            if (GameManager.instance != null) {
                GameManager.instance.onGameEndEvent -= DeactivatePlusIcon;
            }
        }


        #region Public Instance Properties

        public bool IsActive {
            get { return isActive; }
            set {
                // Nothing changes unless the value flips. Going active clears the material so the
                // sprite uses its default. Going inactive restores the saved material and puts
                // shaderInactive on it.
                if (isActive != value) {
                    isActive = value;

                    if (icon == null) {
                        return;
                    }

                    if (isActive) {
                        icon.Material = null;
                    }
                    else if (icon) {
                        icon.Material = materialInactive;
                        if (icon.Material != null) {
                            icon.Material.shader = shaderInactive;
                        }
                    }
                }
            }
        }

        public Skill Skill {
            get { return skill; }
            set { skill = value; }
        }

        public UnityEngine.Texture Icon {
            get { return icon.Texture; }
            set { icon.Texture = value; }
        }

        public UnityEngine.Shader Shader {
            set {
				// The shader goes onto RenderMaterial when the icon has one, and onto Material
				// otherwise.
				if(icon.RenderMaterial != null){
					icon.RenderMaterial.shader = value;
				}else{
					icon.Material.shader = value;
				}
            }
        }

        public void SetLevel(int lvl, bool effect = false) {
            // The label is written only on change. levelValue starts at 0, so an initial
            // SetLevel(0) leaves the label text as it is.
            if (levelValue != lvl) {
                levelValue = lvl;
                level.Text = levelValue.ToString();
            }
        }

        public float Cooldown {
            get {
                return cooldownFill;
            }
            set {
                cooldownFill = value;
                // Only an exact 0 hides the overlay and the counter. Any other value, for example
                // 0.25, shows both and fills the radial sprite to that amount.
                if (cooldownFill == 0) {
                    if (cooldown.gameObject.activeSelf) {
                        cooldown.gameObject.SetActive(false);
						cooldownLabel.gameObject.SetActive(false);
                    }
                }
                else {
                    if (!cooldown.gameObject.activeSelf) {
                        cooldown.gameObject.SetActive(true);
						cooldownLabel.gameObject.SetActive(true);
                    }
                    cooldown.FillAmount = cooldownFill;
                }
            }
        }

        public bool Activable {
            get {
                return activable;
            }
            set {

                if (value == activable) {
                    return;
                }
                activable = value;
                // This shares the overlay objects with Cooldown, so whichever setter ran last
                // decides what shows. Not activable means a full overlay with FillAmount 1.
                if (activable) {
                    if (cooldown.gameObject.activeSelf) {
                        cooldown.gameObject.SetActive(false);
                        cooldownLabel.gameObject.SetActive(false);
                    }
                }
                else {
                    if (!cooldown.gameObject.activeSelf) {
                        cooldown.gameObject.SetActive(true);
                        cooldownLabel.gameObject.SetActive(true);
                    }
                    cooldown.FillAmount = 1;
                }
            }
        }

        public int CooldownCount {
            get {
                return cooldownCount;
            }
            set {
                cooldownCount = value;
                cooldownLabel.Text = cooldownCount.ToString();
            }
        }

        public bool IsOOM {
            get { return isOMM; }
            set {
                isOMM = value;

                // The oom overlay only appears while the cooldown overlay is hidden. If a cooldown
                // ends later, the overlay stays hidden until IsOOM is set again. Clearing the flag
                // hides it whatever the cooldown state.
                if (oom != null) {
                    if (isOMM == true && oom.gameObject.activeSelf == false
                        && cooldown.gameObject.activeSelf == false) {
                        oom.gameObject.SetActive(true);
                        oomLabel.gameObject.SetActive(true);
                    }

                    if (isOMM == false && oom.gameObject.activeSelf == true) {
                        oom.gameObject.SetActive(false);
                        oomLabel.gameObject.SetActive(false);
                    }
                }
            }
        }

        public int Mana {
            get { return mana; }
            set {
                mana = value;
                // The mana value is shown on the oom overlay's label.
                oomLabel.Text = mana.ToString();
            }
        }

        public dfButton Plus {
            get { return plus; }
        }

        public int Slot {
            get { return slot; }
            set { slot = value; }
        }

        public dfButton Target {
            get { return target; }
        }

        public bool isQueued {
            get { return queue.IsVisible; }
            set {
                // The visibility is written only when it changes.
                if (queue.IsVisible != value) {
                    queue.IsVisible = value;
                }
            }
        }

        public bool isTarget {
            get { return target.IsVisible; }
            set {
                target.IsVisible = value;
            }
        }

        #endregion Public Instance Properties

        #region Protected Instance Methods

        void Awake() {
            // This runs before the material capture and hides the oom overlay at start. If oom is
            // assigned, oomLabel must be assigned too.
            IsOOM = false;
			if(icon && icon.RenderMaterial){
				materialInactive = icon.RenderMaterial;
			}else if(icon){
            	materialInactive = icon.Material;
			}
        }

        #endregion Protected Instance Methods

    }
}
