/*
 * Turns number pad presses into calls on the owning page. Pick-up and hang-up forward directly,
 * and keypad buttons append a character to CallNumber and start a DTMF tone that the release
 * handler stops.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SilverlightSIPClient;

namespace SilverlightSIPClient
{
    public partial class NumPad : UserControl
    {
        public MainPage owner;

        #region Constructor

        public NumPad() {
            InitializeComponent();
        }

        #endregion //Constructor

        private void Btn_PickUp(Object sender, RoutedEventArgs e) {
            owner.PickUp();   
        }

        private void Btn_HangUP(Object sender, RoutedEventArgs e) {
            owner.HangUp(); 
        }

        private void Button_KeypadClick(object sender, RoutedEventArgs e) {

            Button _btn = (Button)sender;

            // Each keypad Tag must parse as an integer or int.Parse throws. 10 appends '*', 11
            // appends '#', and any other value is appended as its digits, so Tag "7" adds "7".
            switch(int.Parse(_btn.Tag.ToString())) {
                case 10:
                    owner.CallNumber += "*";
                    break;
                case 11:
                    owner.CallNumber += "#";
                    break;
                default:
                    owner.CallNumber += int.Parse(_btn.Tag.ToString());
                    break;
            }


            owner.BtnMouseLeftDown(int.Parse(_btn.Tag.ToString()));
        }

        private void ButtonEx_MouseLeftButtonUpEx(object sender, EventArgs e) {
            Button _btn = (Button)sender;
            owner.BtnMouseLeftUp(int.Parse(_btn.Tag.ToString()));
        }
    }
}
