using NormeDor.Models;
using System.Collections.ObjectModel;

namespace NormeDor.ViewModels
{
    public class MedsViewModel : BaseViewModel
    {
        public ObservableCollection<MedicinaClass> Meds { get; private set; }

        public MedsViewModel(ObservableCollection<MedicinaClass> meds)
        {
            Title = "Elenco Medici";
            Meds = meds;
        }
    }
}
