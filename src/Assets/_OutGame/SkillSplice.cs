/*
 * A skill slot button that, when pressed, shows its enabled sprite and passes its SplicePosition
 * to SkillsMenu.SetSkill. Activate and Deactivate swap the two sprites. The press acts on
 * mouse-down, because Awake hooks OnMouseDown to the dfButton's MouseDown event. SkillsMenu and
 * SplicePosition are hidden from the Inspector, so code must set them before the first press.
 */
using UnityEngine;
using _GUI._Daikon.Core;

namespace Assets._OutGame
{
    public class SkillSplice : MonoBehaviour
    {
        public dfSprite EnabledTexture;
        public dfSprite DisabledTexture;
        public dfTextureSprite Icon;
        public AudioEvent AudioEvent;

        [HideInInspector]
        public SkillsMenu SkillsMenu;

        [HideInInspector]
        public int SplicePosition;
        
        #region Unity
        private void Awake()
        {
            dfButton button = GetComponent<dfButton>();
            button.MouseDown += new MouseEventHandler(OnMouseDown);
        }

        private void OnDestroy()
        {
            dfButton button = GetComponent<dfButton>();
            // A new wrapper still unsubscribes, since delegates compare equal by target and
            // method.
            button.MouseDown -= new MouseEventHandler(OnMouseDown);
        }

        private void Start()
        {
            EnabledTexture.Show();
            DisabledTexture.Hide();
        }

        #endregion

        public void Activate()
        {
            // Reuses Start, the same enabled-shown, disabled-hidden state as on first frame.
            Start();
        }

        public void Deactivate()
        {
            EnabledTexture.Hide();
            DisabledTexture.Show();
        }

        #region Event Handlers
        public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            EnabledTexture.Show();
            DisabledTexture.Hide();

            SkillsMenu.SetSkill(SplicePosition);
        }

        public void OnMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            OnClick(control, mouseEvent);
        }
        #endregion
    }
}
