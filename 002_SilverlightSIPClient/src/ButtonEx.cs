using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace SilverlightSIPClient
{
    /// <summary>
    /// The keypad's button: it raises MouseLeftButtonUpEx when the left button is released, the
    /// event that a plain Button swallows.
    /// </summary>
    public class ButtonEx : Button
    {
        public event EventHandler MouseLeftButtonUpEx;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            EventHandler handler = MouseLeftButtonUpEx;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
