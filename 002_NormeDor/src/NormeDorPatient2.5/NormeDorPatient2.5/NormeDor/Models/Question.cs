#region USING_DIRECTIVES

using System.ComponentModel;
#endregion

namespace NormeDor.Models
{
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
