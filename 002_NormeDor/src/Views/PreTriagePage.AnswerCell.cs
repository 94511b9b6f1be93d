/*
 * Builds the template cell for each answer row of a list: a checkbox bound to the item's State, a
 * transparent tap-catching box laid over that checkbox, and a label bound to the item's
 * Description. The list's MutualAnswers flag decides whether taps reach the checkbox directly or
 * go through the box, and each path calls its own handler on this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    public partial class PreTriagePage : ContentPage
    {
        private ViewCell CreateAnswerCell()
        {
                ViewCell cell = new ViewCell();

                // Star widths split the space left after the 7-unit column spacing in a 15:85
                // ratio; a 300-wide row gives about 44 and 249.
                Grid mainGrid = new Grid
                {
                    Margin = new Thickness(0, 10),
                    RowSpacing = 0,
                    ColumnSpacing = 7,
                    BackgroundColor = Color.Transparent,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = new GridLength(15, GridUnitType.Star)},
                        new ColumnDefinition{Width = new GridLength(85, GridUnitType.Star)},
                    }
                };

                        CheckBox checkbox = new CheckBox();
                        checkbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("State"));
                        Grid.SetColumn(checkbox, 0);
                        checkbox.HorizontalOptions = LayoutOptions.EndAndExpand;
                        checkbox.VerticalOptions = LayoutOptions.CenterAndExpand;
                        checkbox.CheckedChanged += AnswerCheckBox_CheckedChanged;
                        mainGrid.Children.Add(checkbox);


                        // The box goes into the same column after the checkbox, so it is drawn on
                        // top and takes the taps while it is visible.
                        BoxView boxView = new BoxView();
                        // Visibility binds to the ancestor ListView's BindingContext, not to the
                        // row item.
                        boxView.SetBinding(IsVisibleProperty, new Binding("BindingContext.MutualAnswers", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ListView))));
                        boxView.BackgroundColor = Color.Transparent;
                        Grid.SetColumn(boxView, 0);
                        boxView.HorizontalOptions = LayoutOptions.FillAndExpand;
                        boxView.VerticalOptions = LayoutOptions.FillAndExpand;
                        TapGestureRecognizer tapGestureReconizer = new TapGestureRecognizer();
                        tapGestureReconizer.NumberOfTapsRequired = 1;
                        tapGestureReconizer.Tapped += AnswerCheckBox_Tapped;
                        boxView.GestureRecognizers.Add(tapGestureReconizer);
                        mainGrid.Children.Add(boxView);

                        Label label = new Label();
                        label.SetBinding(Label.TextProperty, new Binding("Description"));
                        Grid.SetColumn(label, 1);
                        // A dynamic resource re-applies the style if that resource is replaced at
                        // runtime.
                        label.SetDynamicResource(StyleProperty,"LabelPageHeadingSmallStyle");
                        label.HorizontalOptions = LayoutOptions.StartAndExpand;
                        label.VerticalOptions = LayoutOptions.CenterAndExpand;
                        mainGrid.Children.Add(label);


                        cell.View = mainGrid;
                        return cell;

        }
    }
}
