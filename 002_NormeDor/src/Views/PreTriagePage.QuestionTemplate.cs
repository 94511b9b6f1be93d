/*
 * Builds, in code, the card view that the pre-triage question carousel shows for each question.
 * The card is a framed three-row grid. The top row holds the question number, the tappable title
 * and the answer list. The middle row holds a detail question that is enabled and faded by a
 * view-model flag. The bottom row holds back, next and finish buttons. Plain paths such as "Title"
 * and "Answers" bind to the question the card is built for. Paths on QuestionsCarouselView read
 * either the carousel's Position or, through "BindingContext.", the page view model's flags and
 * commands. FindStaticResource resolves converters and colors when the card is built, looking
 * first in the page's dictionary and then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NormeDor.Models;
using ZXing.Net.Mobile.Forms;
using NormeDor.Services;

namespace NormeDor.Views
{
    public partial class PreTriagePage : ContentPage
    {
        /// <summary>
        /// Used as the row factory for the main answer list. DataTemplate calls it each time it
        /// needs a new cell, and it hands that work to CreateAnswerCell.
        /// </summary>
        private object LoadAnswerTemplate() => CreateAnswerCell();

        /// <summary>
        /// Each call creates a fresh DetailAnswerTemplate whose root points back at this page, then
        /// returns the cell content it loads.
        /// </summary>
        private object LoadDetailAnswerTemplate() => new QuestionTemplate.DetailAnswerTemplate { root = this }.LoadDataTemplate();

        /// <summary>
        /// Called by the carousel's DataTemplate once per realized item, so every element, binding
        /// and event subscription below is created anew for each question card.
        /// </summary>
        private object LoadQuestionTemplate()
        {
            // Outer wrapper that holds only the frame and is the object handed back to the
            // DataTemplate.
            var questionLayout = new StackLayout();

            var questionFrame = new Frame
            {
                HasShadow = true,
                CornerRadius = 5f,
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // SetDynamicResource keeps the border and background tied to the resource keys, so a
            // theme swap at runtime recolors existing cards.
            questionFrame.SetDynamicResource(Frame.BorderColorProperty, "PrimaryDark");
            questionFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "ThemeColor");

            var contentGrid = new Grid { BackgroundColor = Color.Transparent };
            // The two star rows share whatever height the Auto button row leaves, in a 35:65
            // ratio. If 200 units remain, the question row gets 70 and the detail row 130.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var backgroundImage = new Image
            {
                Source = "bg_pretriage_covid19",
                Opacity = 0.1,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The faint background image spans all three rows and is added first, so the later
            // children draw over it.
            Grid.SetRow(backgroundImage, 0);
            Grid.SetRowSpan(backgroundImage, 3);
            contentGrid.Children.Add(backgroundImage);

            // Question header and answers
            var questionSection = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };
            Grid.SetRow(questionSection, 0);

            var headerGrid = new Grid();
            // Header split 10:90 between the question number and its title.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90, GridUnitType.Star) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var numberLabel = new Label();
            // The number label shows the carousel's Position passed through incIntConverter with
            // parameter "1", not a value taken from the question itself.
            numberLabel.SetBinding(Label.TextProperty, new Binding("Position",
                converter: (IValueConverter)FindStaticResource("incIntConverter"),
                converterParameter: "1",
                source: QuestionsCarouselView));
            Grid.SetRow(numberLabel, 0);
            Grid.SetColumn(numberLabel, 0);
            numberLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelPageHeadingMediumStyle");
            headerGrid.Children.Add(numberLabel);

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10)
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelPageHeadingMediumStyle");
            headerGrid.Children.Add(titleLabel);

            // Transparent BoxView over both header columns, added after the labels so it sits on
            // top of them and receives taps anywhere on the header.
            var titleTapArea = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(titleTapArea, 0);
            Grid.SetColumn(titleTapArea, 0);
            Grid.SetColumnSpan(titleTapArea, 2);
            var titleTapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            titleTapGesture.Tapped += QuestionTitle_Tapped;
            titleTapArea.GestureRecognizers.Add(titleTapGesture);
            headerGrid.Children.Add(titleTapArea);

            questionSection.Children.Add(headerGrid);

            // SelectionMode None keeps rows from staying selected, and answer taps are handled
            // through ItemTapped instead.
            var answersListView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(LoadAnswerTemplate)
            };
            answersListView.SetBinding(ListView.ItemsSourceProperty, "Answers");
            answersListView.ItemTapped += AnswersListView_ItemTapped;
            questionSection.Children.Add(answersListView);

            contentGrid.Children.Add(questionSection);

            // Detail question
            var detailSection = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };
            Grid.SetRow(detailSection, 1);
            // IsEnabled and Opacity both follow the view model's IsEnabledDetailQuestion, so the
            // detail block is disabled and dimmed together. The opacity value comes from
            // setIsEnabledOpacityConverter.
            detailSection.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEnabledDetailQuestion",
                source: QuestionsCarouselView));
            detailSection.SetBinding(VisualElement.OpacityProperty, new Binding("BindingContext.IsEnabledDetailQuestion",
                converter: (IValueConverter)FindStaticResource("setIsEnabledOpacityConverter"),
                source: QuestionsCarouselView));

            var detailTitleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10)
            };
            // Reads the title of the current question's DetailQuestion, so it follows the item
            // binding context rather than the view model.
            detailTitleLabel.SetBinding(Label.TextProperty, "DetailQuestion.Title");
            Grid.SetRow(detailTitleLabel, 0);
            Grid.SetColumn(detailTitleLabel, 1);
            detailTitleLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelPageHeadingMediumStyle");
            detailSection.Children.Add(detailTitleLabel);

            var detailAnswersListView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(LoadDetailAnswerTemplate)
            };
            // Detail answers come from DetailQuestion.Answers, and taps on them go to a handler
            // separate from the main list's.
            detailAnswersListView.SetBinding(ListView.ItemsSourceProperty, "DetailQuestion.Answers");
            detailAnswersListView.ItemTapped += DetailQuestionAnswersListView_ItemTapped;
            detailSection.Children.Add(detailAnswersListView);

            contentGrid.Children.Add(detailSection);

            // Navigation buttons
            var buttonsSection = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0
            };
            Grid.SetRow(buttonsSection, 2);

            var buttonsGrid = new Grid();
            // The back button and the forward group sit in the outer 35-star columns, with the
            // 30-star middle column left empty between them.
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var backButton = new Button
            {
                Text = "Indietro",
                ImageSource = "ic_navigate_before",
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0),
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible = true
            };
            Grid.SetColumn(backButton, 0);
            Grid.SetRow(backButton, 0);
            backButton.SetDynamicResource(VisualElement.StyleProperty, "ButtonStyle");
            // Back and next both run the view model's ScrollToCommand. Their parameter is Position
            // through incIntConverter, with "-1" here and "1" for the next button.
            backButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ScrollToCommand",
                source: QuestionsCarouselView));
            backButton.SetBinding(Button.CommandParameterProperty, new Binding("Position",
                converter: (IValueConverter)FindStaticResource("incIntConverter"),
                converterParameter: "-1",
                source: QuestionsCarouselView));
            // The cast requires the PrimaryText resource to be a Color, and it is read once when
            // the card is built, unlike the dynamic styles.
            backButton.SetValue(IcColorEffect.ColorProperty, (Color)FindStaticResource("PrimaryText"));
            // Trigger bound to the carousel Position with Value "0" that sets the back button's
            // IsVisible to false. Outside that condition the button keeps the IsVisible = true set
            // above.
            var firstQuestionTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("Position", source: QuestionsCarouselView),
                Value = "0"
            };
            firstQuestionTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            backButton.Triggers.Add(firstQuestionTrigger);
            buttonsGrid.Children.Add(backButton);

            // The forward grid's visibility follows the view model's NextIsVisible. It holds the
            // next and finish buttons in the same single cell.
            var forwardGrid = new Grid { HorizontalOptions = LayoutOptions.Fill };
            Grid.SetColumn(forwardGrid, 2);
            Grid.SetRow(forwardGrid, 0);
            forwardGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.NextIsVisible",
                source: QuestionsCarouselView));

            var nextButton = new Button
            {
                Text = "Avanti",
                ImageSource = "ic_navigate_next",
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 0),
                HorizontalOptions = LayoutOptions.Fill
            };
            // The next button binds ProcedureCompleted through invertBoolConverter, while the
            // finish button binds the same flag directly. The two stacked buttons therefore switch
            // on that one value.
            nextButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ProcedureCompleted",
                converter: (IValueConverter)FindStaticResource("invertBoolConverter"),
                source: QuestionsCarouselView));
            nextButton.SetDynamicResource(VisualElement.StyleProperty, "ButtonStyle");
            nextButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ScrollToCommand",
                source: QuestionsCarouselView));
            nextButton.SetBinding(Button.CommandParameterProperty, new Binding("Position",
                converter: (IValueConverter)FindStaticResource("incIntConverter"),
                converterParameter: "1",
                source: QuestionsCarouselView));
            nextButton.SetValue(IcColorEffect.ColorProperty, (Color)FindStaticResource("PrimaryText"));
            forwardGrid.Children.Add(nextButton);

            var finishButton = new Button
            {
                Text = "Termina",
                ImageSource = "ic_done",
                HorizontalOptions = LayoutOptions.Fill
            };
            finishButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ProcedureCompleted",
                source: QuestionsCarouselView));
            finishButton.SetDynamicResource(VisualElement.StyleProperty, "ButtonStyle");
            // Finishing runs SaveCommand rather than scrolling.
            finishButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SaveCommand",
                source: QuestionsCarouselView));
            finishButton.SetValue(IcColorEffect.ColorProperty, (Color)FindStaticResource("PrimaryText"));
            forwardGrid.Children.Add(finishButton);

            buttonsGrid.Children.Add(forwardGrid);
            buttonsSection.Children.Add(buttonsGrid);
            contentGrid.Children.Add(buttonsSection);

            questionFrame.Content = contentGrid;
            questionLayout.Children.Add(questionFrame);
            return questionLayout;
        }

        /// <summary>
        /// Lookup used for converters and colors at build time. The page's own Resources win when
        /// they contain the key, and the null check covers a page with no dictionary.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Fallback with no existence check. A key missing from both dictionaries is left to
            // the application dictionary's indexer to handle.
            return Application.Current.Resources[key];
        }
    }
}
