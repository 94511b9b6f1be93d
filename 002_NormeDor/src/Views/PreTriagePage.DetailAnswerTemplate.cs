/*
 * Builds, in code, the list row for one answer of a detail question: a ViewCell holding a
 * two-column grid with a bound checkbox, a transparent tap overlay over that checkbox and a
 * description label. Checkbox changes and overlay taps go to handlers on the page held in root, so
 * root must be set before LoadDataTemplate runs. The overlay's visibility follows the
 * DetailQuestion.MutualAnswers value on the enclosing ListView's binding context.
 */
using System;
using Xamarin.Forms;

namespace NormeDor.Views
{
    public partial class PreTriagePage : ContentPage
    {
        private sealed partial class QuestionTemplate
        {
            internal sealed partial class DetailAnswerTemplate
            {
                /// <summary>
                /// Page whose handlers are wired into each cell; it is dereferenced when both
                /// handlers are attached, so a null value throws there.
                /// </summary>
                internal PreTriagePage root;

                /// <summary>
                /// Each call builds a new cell with its own controls and its own handler
                /// subscriptions.
                /// </summary>
                internal object LoadDataTemplate()
                {
                    var answerCell = new ViewCell();

                    var answerGrid = new Grid
                    {
                        Margin = new Thickness(0, 20),
                        RowSpacing = 0.0,
                        ColumnSpacing = 7.0,
                        BackgroundColor = Color.Transparent
                    };
                    // Star widths split the width left after spacing 15:85, so a 300-unit row
                    // gives about 44 units to the checkbox column and 249 to the label.
                    answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
                    answerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85, GridUnitType.Star) });

                    var answerCheckBox = new CheckBox
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    answerCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("State"));
                    Grid.SetColumn(answerCheckBox, 0);
                    // CheckedChanged also fires when the State binding changes IsChecked, so the
                    // handler sees programmatic updates as well as user toggles.
                    answerCheckBox.CheckedChanged += new EventHandler<CheckedChangedEventArgs>(root.DetailQuestionAnswerCheckBox_CheckedChanged);
                    answerGrid.Children.Add(answerCheckBox);

                    var tapOverlay = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // The overlay shares column 0 and is added after the checkbox, so when visible
                    // it sits on top and takes the touch. The binding reads the ancestor
                    // ListView's context, not the row item, so every row shows or hides it
                    // together.
                    tapOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.DetailQuestion.MutualAnswers", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ListView))));
                    Grid.SetColumn(tapOverlay, 0);
                    var overlayTap = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    overlayTap.Tapped += new EventHandler(root.DetailQuestionAnswerCheckBox_Tapped);
                    tapOverlay.GestureRecognizers.Add(overlayTap);
                    answerGrid.Children.Add(tapOverlay);

                    var descriptionLabel = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                    Grid.SetColumn(descriptionLabel, 1);
                    // A dynamic resource is looked up by key and re-applied if that resource
                    // changes at runtime.
                    descriptionLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelPageHeadingSmallStyle");
                    answerGrid.Children.Add(descriptionLabel);

                    answerCell.View = answerGrid;
                    return answerCell;
                }
            }
        }
    }
}
