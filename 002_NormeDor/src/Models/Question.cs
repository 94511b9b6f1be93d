/*
 * Observable question models for data binding. Question raises PropertyChanged through SetProperty
 * only when a value actually changes. Answer raises it only for State, not for Description or
 * HasDetailQuestion. MasterDetailQuestion reuses SetProperty and adds one nested Question. Answers
 * is an array compared by reference, so changing an element's fields raises nothing on the
 * question; only assigning a different array does.
 */
#region USING_DIRECTIVES

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
#endregion

namespace NormeDor.Models
{
    /// <summary>
    /// Observable question with its answers
    /// </summary>
    public class Question : INotifyPropertyChanged
    {
        #region PROPERTIES

        private string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Starts as an empty array so callers can iterate Answers without a null check.
        /// </summary>
        private Answer[] answers = new Answer[0];
        public Answer[] Answers
        {
            get => answers;
            set => SetProperty(ref answers, value);
        }

        private bool mutualAnswers;
        public bool MutualAnswers
        {
            get => mutualAnswers;
            set => SetProperty(ref mutualAnswers, value);
        }

        #endregion

        #region INOTIFYPROPERTYCHANGED

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true when the value changed. CallerMemberName supplies the calling property's
        /// name, so setters need not pass it.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Observable answer of a question
    /// </summary>
    public class Answer : INotifyPropertyChanged
    {
        public string Description { get; set; }

        public bool HasDetailQuestion { get; set; }

        private bool state;
        public bool State
        {
            get => state;
            set
            {
                // Skips the event when the value is unchanged, so setting the same state again
                // does not notify.
                if (state == value) return;
                state = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Class for question / answers
    /// </summary>
    public class MasterDetailQuestion : Question, INotifyPropertyChanged
    {
        #region PROPERTIES

        private Question detailQuestion;
        public Question DetailQuestion
        {
            get => detailQuestion;
            set => SetProperty(ref detailQuestion, value);
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The default detail is an empty Question; the other constructor stores its argument as
        /// given, null included.
        /// </summary>
        public MasterDetailQuestion()
        {
            this.DetailQuestion = new Question();
        }

        public MasterDetailQuestion(Question detailQuestion)
        {
            this.DetailQuestion = detailQuestion;
        }

        #endregion
    }
}
