/*
 * Shows this button's own GameObject while it is looked at and hides it on look exit.
 */
namespace Assets.Scripts.UI.Button
{
    public class ButtonGameObjectToggler : WandsButtonHighlighter
    {
        public override void LookEnter()
        {
            gameObject.SetActive(true);
        }

        public override void LookExit()
        {
            gameObject.SetActive(false);
        }
    }
}
