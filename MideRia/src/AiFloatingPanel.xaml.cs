/*
 * Slides an options panel in and out by animating the grid's width between 0 and 320 pixels over
 * 250 ms, and collects AI rewrite or proofread settings into the caller's AiEventArgs. OpenPanel
 * keeps the args object and prepares the rows and the language choice. OK writes the chosen
 * language, the style and audience indexes and the prompt back into that same object, closes the
 * panel and raises AiOptionSet. Cancel closes the panel and raises AiCancel. IsOpen changes as
 * soon as an animation starts, not when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MideRia.Translate;

namespace MideRia
{
    /// <summary>
    /// AiFloatingPanel.xaml 的互動邏輯
    /// </summary>
    public partial class AiFloatingPanel : UserControl
    {
        private const int MAX_WIDTH = 320;
        private const int OPEN_DURATION_MS = 250;
        private readonly Storyboard openStoryboard;
        private readonly Storyboard closeStoryboard;
        private readonly List<LangModel> outputLangs = new List<LangModel>();

        public bool IsOpen { get; private set; }
        private AiEventArgs aiEventArgs;

        public event EventHandler<AiEventArgs> AiOptionSet;
        public event EventHandler AiCancel;

        public AiFloatingPanel()
        {
            InitializeComponent();

            // The grid starts collapsed. The open and close guards read this width to decide
            // whether to act.
            grid.Width = 0;
            var openAnim = new DoubleAnimation
            {
                From = 0,
                To = MAX_WIDTH,
                Duration = TimeSpan.FromMilliseconds(OPEN_DURATION_MS),
                DecelerationRatio = 0.2
            };

            var closeAnim = new DoubleAnimation
            {
                From = MAX_WIDTH,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(OPEN_DURATION_MS),
                DecelerationRatio = 0.2
            };

            // The animations find the grid by name, so the grid must carry a registered Name for
            // BeginStoryboard to resolve it.
            Storyboard.SetTargetName(openAnim, grid.Name);
            Storyboard.SetTargetProperty(openAnim, new PropertyPath(WidthProperty));
            Storyboard.SetTargetName(closeAnim, grid.Name);
            Storyboard.SetTargetProperty(closeAnim, new PropertyPath(WidthProperty));

            openStoryboard = new Storyboard();
            openStoryboard.Children.Add(openAnim);

            closeStoryboard = new Storyboard();
            closeStoryboard.Children.Add(closeAnim);

            openAnim.Freeze();
            closeAnim.Freeze();

            cbOutputLang.ItemsSource = Languages.TChatRewriteLangs;
        }

        public void OpenPanel(AiEventArgs args)
        {
            // This returns only once the width has reached 320. A call made while opening is still
            // under way restarts the animation from 0.
            if ((int)grid.Width >= MAX_WIDTH)
                return;

            if (args.IsRewrtire)
            {
                // Rewrite mode sizes rows 2 and 3 to their content and gives row 4 the remaining
                // space. Proofread mode shrinks all three to zero height.
                row2.Height = row3.Height = new GridLength(1, GridUnitType.Auto);
                row4.Height = new GridLength(1, GridUnitType.Star);//滾出可視範圍
                // A selection length of 0 gives the full-text title. Any positive length, such as
                // 5, gives the partial title.
                labelAiTitle.Content = (args.SelectionLength > 0) ? Properties.Resources.TitleAiRewitePartial : Properties.Resources.TitleAiRewiteFull;
            }
            else
            {
                row2.Height = row3.Height = row4.Height = new GridLength(0, GridUnitType.Pixel);
                labelAiTitle.Content = Properties.Resources.BtnAiProofread;
            }

            // The last language whose code matches args.Language is selected. If none matches,
            // index 0 stays selected.
            int idx = 0;
            for (int i = 0; i < Languages.TChatRewriteLangs.Count; ++i)
            {
                LangModel m = Languages.TChatRewriteLangs.GetItemAt(i) as LangModel;
                if (m?.LanguageCode == args.Language)
                    idx = i;
            }
            cbOutputLang.SelectedIndex = idx;
            tbUserPrompt.Text = string.Empty;
            tbPlaceHolder.Visibility = Visibility.Visible;
            aiEventArgs = args;
            grid.BeginStoryboard(openStoryboard);
            IsOpen = true;
        }

        public void ClosePanel()
        {
            if ((int)grid.Width <= 0)
                return;
            grid.BeginStoryboard(closeStoryboard);
            IsOpen = false;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // If no LangModel is selected, the language passed to OpenPanel is kept.
            if (cbOutputLang.SelectedItem is LangModel m)
                aiEventArgs.Language = m.LanguageCode;
            // When nothing is selected, SelectedIndex is -1 and is passed on as it is.
            aiEventArgs.StyleId = cbStyle.SelectedIndex;
            aiEventArgs.AudienceId = cbAudience.SelectedIndex;
            aiEventArgs.UserPrompt = tbUserPrompt.Text;
            // The panel closes before the event is raised, so handlers already see IsOpen as
            // false.
            ClosePanel();
            AiOptionSet?.Invoke(this, aiEventArgs);
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            ClosePanel();
            AiCancel?.Invoke(this, EventArgs.Empty);
        }

        private void TbUserPrompt_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Only focus hides the placeholder. OpenPanel makes it visible again on the next
            // opening.
            tbPlaceHolder.Visibility = Visibility.Collapsed;
        }
    }
}
