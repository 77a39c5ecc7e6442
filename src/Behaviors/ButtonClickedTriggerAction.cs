/*
 * Marks the button that fired the trigger red and disables it, so further presses are ignored.
 */
using Xamarin.Forms;

namespace dorsario._1.Behaviors
{
    public class ButtonClickedTriggerAction : TriggerAction<Button>
    {
        protected override void Invoke(Button sender)
        {
            sender.BackgroundColor = Color.Red;
            sender.IsEnabled = false;
        }
    }
}
