/*
 * Shows a cycling loading caption on a WinForms button and keeps the button disabled until
 * stopped. StartAnimation loops while a shared flag is set. StopAnimation clears the flag and
 * restores the original caption and enabled state, but the loop notices only after its current
 * delay ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CommonComponents.Animations
{
    public class ButtonLoadAnimator
    {
        private readonly Button _button;
        private readonly string _defaultText;
        private bool _isAnimationActive;
        private readonly string[] _dotsArray = { "", ".", "..", "..." };

        public ButtonLoadAnimator(Button button)
        {
            _button = button;
            // The caption is captured once here, so later edits to the button text are overwritten
            // on start and stop.
            _defaultText = button.Text;
        }

        public async void StartAnimation()
        {
            _isAnimationActive = true;
            _button.Text = _defaultText;
            _button.Enabled = false;

            int dotsCount = 0;
            while (_isAnimationActive)
            {
                // The index is advanced before use, so the captions show one, two, then three
                // dots, then none, and repeat.
                dotsCount = (dotsCount + 1) % _dotsArray.Length;
                _button.Text = "Загрузка" + _dotsArray[dotsCount];
                await Task.Delay(TimeSpan.FromMilliseconds(300));
            }
            _button.Text = _defaultText;
        }

        public void StopAnimation()
        {
            _isAnimationActive = false;
            _button.Text = _defaultText;
            _button.Enabled = true;
        }
    }
}
