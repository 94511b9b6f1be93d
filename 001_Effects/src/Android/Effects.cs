using Xamarin.Forms;

[assembly: ResolutionGroupName("it.fennera.normedor")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.EditorColorEffect), "EditorColorEffect")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.EntryColorEffect), "EntryColorEffect")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.PickerColorEffect), "PickerColorEffect")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.StepperColorEffect), "StepperColorEffect")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.IcColorEffect), "IcColorEffect")]
[assembly: ExportEffect(typeof(FOG.Droid.Services.Effects.StatusBarEffect), "StatusBarEffect")]
