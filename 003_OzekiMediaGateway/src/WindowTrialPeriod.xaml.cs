/*
 * Fixed-size notice dialog whose content is built at runtime from inline XAML instead of a
 * compiled page. The constructor parses the markup, then finds the OK button and the link by name
 * and wires their Click events. OK closes the dialog by setting DialogResult, and the link opens a
 * site in a new browser window. Because the close button is hidden, OK is the built-in way to
 * dismiss it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Browser;


namespace Ozeki.MediaGateway
{
    public class WindowTrialPeriod : ChildWindow
    {
        #region Ctor

        public WindowTrialPeriod()
        {

            this.Title = "Ozeki VoIP SDK";
            this.HasCloseButton = false;

            this.Height = 150;
            this.Width = 305;
            string content = @"<Grid xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Margin='2' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
                            <Grid.RowDefinitions>
                                <RowDefinition />
                                <RowDefinition Height='Auto' />
                            </Grid.RowDefinitions>
                            <Button x:Name='btnOk' Content='OK' Width='75' Height='23' HorizontalAlignment='Center'  Margin='102,8,106,-1' Grid.Row='1' />
                            <TextBlock Margin='0' TextWrapping='Wrap' VerticalAlignment='Top'>
                                <Run Text='Trial version notification'/>
                                <LineBreak/>
                                <Run Text='Please purchase a license to remove this popup!'/>
                                <LineBreak/>
                                <LineBreak/>
                                <Run Text='You may purchase a license at'/>
                            </TextBlock>
                            <HyperlinkButton Name='lnkSDK' Content='http://www.product-site.example' HorizontalAlignment='Center' Margin='-2,64,117,0' VerticalAlignment='Top' Height='19'/>
                        </Grid>";
            // XamlReader.Load needs the default and x namespaces declared in the markup itself,
            // which the root Grid does. The x:Name and Name values set there are the names
            // FindChild looks up below.
            this.Content = XamlReader.Load(content);
            var btnOk = UIHelper.FindChild<Button>(this.Content as DependencyObject, "btnOk");

            btnOk.Click += (sender, e) =>
            {
                // Setting DialogResult on a ChildWindow closes it.
                this.DialogResult = true;
            };


            HyperlinkButton lnk = UIHelper.FindChild<HyperlinkButton>(this.Content as DependencyObject, "lnkSDK");

            lnk.Click += (sender, e) =>
            {
                // The "_blank" target opens a new browser window, so the hosting page stays where
                // it is.
                HtmlPage.Window.Navigate(new Uri("http://www.product-site.example"), "_blank");
            };


        }

        #endregion


    }
}
