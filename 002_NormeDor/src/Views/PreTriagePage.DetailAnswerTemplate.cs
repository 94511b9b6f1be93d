namespace NormeDor.Views
{
    public partial class PreTriagePage : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class QuestionTemplate
        {
            internal sealed partial class DetailAnswerTemplate
            {
                internal PreTriagePage root;

                internal object LoadDataTemplate()
                {
                    var answerCell = new global::Xamarin.Forms.ViewCell();

                    var answerGrid = new global::Xamarin.Forms.Grid
                    {
                        Margin = new global::Xamarin.Forms.Thickness(0, 20),
                        RowSpacing = 0.0,
                        ColumnSpacing = 7.0,
                        BackgroundColor = global::Xamarin.Forms.Color.Transparent
                    };
                    answerGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(15, global::Xamarin.Forms.GridUnitType.Star) });
                    answerGrid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(85, global::Xamarin.Forms.GridUnitType.Star) });

                    var answerCheckBox = new global::Xamarin.Forms.CheckBox
                    {
                        HorizontalOptions = global::Xamarin.Forms.LayoutOptions.EndAndExpand,
                        VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                    };
                    answerCheckBox.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, new global::Xamarin.Forms.Binding("State"));
                    global::Xamarin.Forms.Grid.SetColumn(answerCheckBox, 0);
                    answerCheckBox.CheckedChanged += new global::System.EventHandler<global::Xamarin.Forms.CheckedChangedEventArgs>(root.DetailQuestionAnswerCheckBox_CheckedChanged);
                    answerGrid.Children.Add(answerCheckBox);

                    var tapOverlay = new global::Xamarin.Forms.BoxView
                    {
                        BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                        HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
                        VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
                    };
                    tapOverlay.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, new global::Xamarin.Forms.Binding("BindingContext.DetailQuestion.MutualAnswers", source: new global::Xamarin.Forms.RelativeBindingSource(global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestor, typeof(global::Xamarin.Forms.ListView))));
                    global::Xamarin.Forms.Grid.SetColumn(tapOverlay, 0);
                    var overlayTap = new global::Xamarin.Forms.TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    overlayTap.Tapped += new global::System.EventHandler(root.DetailQuestionAnswerCheckBox_Tapped);
                    tapOverlay.GestureRecognizers.Add(overlayTap);
                    answerGrid.Children.Add(tapOverlay);

                    var descriptionLabel = new global::Xamarin.Forms.Label
                    {
                        HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Start,
                        HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand,
                        VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand
                    };
                    descriptionLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("Description"));
                    global::Xamarin.Forms.Grid.SetColumn(descriptionLabel, 1);
                    descriptionLabel.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "LabelPageHeadingSmallStyle");
                    answerGrid.Children.Add(descriptionLabel);

                    answerCell.View = answerGrid;
                    return answerCell;
                }
            }
        }
    }
}
