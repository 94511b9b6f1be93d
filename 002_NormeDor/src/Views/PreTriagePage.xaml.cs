/*
 * Runs a pre-triage questionnaire as a carousel of question pages and hands the carousel, plus a
 * factory for the QR code page, to a view model that owns the form data and its commands. Each
 * time the page appears the view model is reset, and each time it disappears the view model is
 * disposed, so one instance is reused across visits. Answer taps and checks change the State flags
 * of the current question's answers, then ask the view model whether Next should show. Carousel
 * scroll events decide when a question is spoken and when the last question has been reached.
 */
using System;
using NormeDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreTriagePage : ContentPage
    {
        /// <summary>
        /// This is the single view model and also the BindingContext; every handler reaches the
        /// form data through it.
        /// </summary>
        private PreTriageViewModel viewModel;

        public PreTriagePage()
        {
            InitializeComponent();
            QuestionsCarouselView.ItemTemplate = new DataTemplate(LoadQuestionTemplate);

            // The view model gets the carousel itself and a factory that builds a QRCodeTotemPage
            // from a QR value and a saved flag; when that factory is called is up to the view
            // model.
            BindingContext = viewModel = new PreTriageViewModel(
                QuestionsCarouselView,
                (qrCodeValue, isSaved) =>
                {
                    return new QRCodeTotemPage(qrCodeValue, isSaved);
                });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, not just the first one, but only if the command
            // allows it.
            if (viewModel.ResetCommand.CanExecute(null))
            {
                viewModel.ResetCommand.Execute(null);
            }
        }

        protected override void OnDisappearing()
        {
            // Dispose runs before base.OnDisappearing. Because OnAppearing resets this same
            // instance, a disposed view model is used again when the page comes back.
            if (viewModel.DisposeCommand.CanExecute(null))
            {
                viewModel.DisposeCommand.Execute(null);
            }

            base.OnDisappearing();
        }

        private void QuestionTitle_Tapped(object sender, EventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;

            // CanSpeak is set before the command's check, so tapping the title asks for speech of
            // the question at the carousel's current Position.
            viewModel.CanSpeak = true;
            if (viewModel.SpeakQuestionAndAnswersCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SpeakQuestionAndAnswersCommand.Execute(currentQuestionPosition);
            }
        }

        private void AnswerCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void AnswerCheckBox_Tapped(object sender, EventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;
            // Single choice: only the answer bound to the tapped BoxView becomes true, and all
            // others become false. The sender must be a BoxView, or the BindingContext access
            // throws.
            foreach (var answer in viewModel.FormDataPreTriage.Questions[currentQuestionPosition].Answers)
            {
                answer.State = answer.Equals((sender as BoxView).BindingContext as Models.Answer);
            }

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void AnswersListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;
            // For mutual questions every answer is cleared first and then the tapped one is
            // toggled, so it always ends up selected. From [true,false,false], tapping index 1
            // gives [false,true,false], and tapping index 0 keeps [true,false,false]. In a
            // non-mutual question, tapping index 0 gives [false,false,false].
            if (viewModel.FormDataPreTriage.Questions[currentQuestionPosition].MutualAnswers)
            {
                foreach (var answer in viewModel.FormDataPreTriage.Questions[currentQuestionPosition].Answers)
                {
                    answer.State = false;
                }
            }

            viewModel.FormDataPreTriage.Questions[currentQuestionPosition].Answers[e.ItemIndex].State = !viewModel.FormDataPreTriage.Questions[currentQuestionPosition].Answers[e.ItemIndex].State;

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void DetailQuestionAnswerCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void DetailQuestionAnswerCheckBox_Tapped(object sender, EventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;
            // This mirrors the answer BoxView tap for the detail question, whose DetailQuestion
            // must not be null.
            foreach (var answer in viewModel.FormDataPreTriage.Questions[currentQuestionPosition].DetailQuestion.Answers)
            {
                answer.State = answer.Equals((sender as BoxView).BindingContext as Models.Answer);
            }

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void DetailQuestionAnswersListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var currentQuestionPosition = QuestionsCarouselView.Position;

            // This follows the same clear-then-toggle rule as the main answer list, applied to the
            // detail question.
            if (viewModel.FormDataPreTriage.Questions[currentQuestionPosition].DetailQuestion.MutualAnswers)
            {
                foreach (var answer in viewModel.FormDataPreTriage.Questions[currentQuestionPosition].DetailQuestion.Answers)
                {
                    answer.State = false;
                }
            }

            viewModel.FormDataPreTriage.Questions[currentQuestionPosition].DetailQuestion.Answers[e.ItemIndex].State = !viewModel.FormDataPreTriage.Questions[currentQuestionPosition].DetailQuestion.Answers[e.ItemIndex].State;

            if (viewModel.SetNextIsVisibleCommand.CanExecute(currentQuestionPosition))
            {
                viewModel.SetNextIsVisibleCommand.Execute(currentQuestionPosition);
            }
        }

        private void QuestionsCarouselView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            var firstPosition = e.FirstVisibleItemIndex;
            var centerPosition = e.CenterItemIndex;
            var lastPosition = e.LastVisibleItemIndex;

            // All three indices are equal only when one item fills the view, meaning the carousel
            // has settled, so that question is spoken.
            if (firstPosition == centerPosition
                && centerPosition == lastPosition)
            {
                if (viewModel.SpeakQuestionAndAnswersCommand.CanExecute(centerPosition))
                {
                    viewModel.SpeakQuestionAndAnswersCommand.Execute(centerPosition);
                }
            }

            // When the last visible item is the centered one, it is treated as the current
            // question. For example, first 2, center 3, last 3 with four questions marks the
            // procedure completed.
            if (firstPosition != centerPosition
                && centerPosition == lastPosition)
            {
                if (viewModel.SetNextIsVisibleCommand.CanExecute(lastPosition))
                {
                    viewModel.CanSpeak = true;
                    viewModel.SetNextIsVisibleCommand.Execute(lastPosition);

                    // ProcedureCompleted changes only when the command may run; otherwise it keeps
                    // its previous value.
                    viewModel.ProcedureCompleted = lastPosition == (viewModel.FormDataPreTriage.Questions.Count - 1);
                }
            }

            // When the first visible item is the centered one, that first item is treated as the
            // current question, by the same rule as the branch above.
            if (firstPosition == centerPosition
                && centerPosition != lastPosition)
            {
                if (viewModel.SetNextIsVisibleCommand.CanExecute(firstPosition))
                {
                    viewModel.CanSpeak = true;
                    viewModel.SetNextIsVisibleCommand.Execute(firstPosition);

                    viewModel.ProcedureCompleted = firstPosition == (viewModel.FormDataPreTriage.Questions.Count - 1);
                }
            }
        }
    }
}
