/*
 * Declares the bindable properties of the PopupLoginHandler grid, a login popup whose settings
 * come in two parallel sets suffixed OP and Paz. Each set has a username, an alias, a biometrics
 * label, a biometrics flag, and a login/logout command with a string parameter, while the show
 * flag, a close command and a biometrics-active flag apply to the whole popup. Only the show flag
 * has a change callback, which copies its value onto the App instance's IsPopupLoginHandlerOpen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NormeDor.Views.Components
{
	public partial class PopupLoginHandler : Grid
	{
		/// <summary>
		/// The callback runs only when the value actually changes, so the default false is never
		/// written to App. It casts Application.Current to App, so the running application must be
		/// that class.
		/// </summary>
		public static readonly BindableProperty PopupLoginHandlerIsShowProperty =
			BindableProperty.Create("PopupLoginHandlerIsShow", typeof(bool), typeof(PopupLoginHandler), false, BindingMode.OneWay,
				propertyChanged: (bindable, oldValue, newValue) => ((App)Application.Current).IsPopupLoginHandlerOpen = (bool)newValue);

		/// <summary>
		/// TwoWay, so a username set on the control flows back to the bound source. The Paz
		/// username below works the same way.
		/// </summary>
		public static readonly BindableProperty PopupLoginHandlerUsernameOPProperty =
	   BindableProperty.Create("PopupLoginHandlerUsernameOP", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.TwoWay);

		public static readonly BindableProperty PopupLoginHandlerUsernamePazProperty =
	   BindableProperty.Create("PopupLoginHandlerUsernamePaz", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.TwoWay);

		/// <summary>
		/// Aliases and biometrics labels are OneWay and flow only from the source to the control.
		/// </summary>
		public static readonly BindableProperty PopupLoginHandlerAliasOPProperty =
		BindableProperty.Create("PopupLoginHandlerAliasOP", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerAliasPazProperty =
	   BindableProperty.Create("PopupLoginHandlerAliasPaz", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerLabelBiometricsOPProperty =
	   BindableProperty.Create("PopupLoginHandlerLabelBiometricsOP", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerLabelBiometricsPazProperty =
	   BindableProperty.Create("PopupLoginHandlerLabelBiometricsPaz", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		/// <summary>
		/// TwoWay with a default of false, so toggling biometrics on the control updates the
		/// source.
		/// </summary>
		public static readonly BindableProperty PopupLoginHandlerBiometricsOPProperty =
	   BindableProperty.Create("PopupLoginHandlerBiometricsOP", typeof(bool), typeof(PopupLoginHandler), false, BindingMode.TwoWay);

		public static readonly BindableProperty PopupLoginHandlerBiometricsPazProperty =
	   BindableProperty.Create("PopupLoginHandlerBiometricsPaz", typeof(bool), typeof(PopupLoginHandler), false, BindingMode.TwoWay);

		/// <summary>
		/// Typed as Command, not ICommand, so a bound value must be a Command or a subclass of it.
		/// </summary>
		public static readonly BindableProperty PopupLoginHandlerLoginLogoutOPCommandProperty =
	   BindableProperty.Create("PopupLoginHandlerLoginLogoutOPCommand", typeof(Command), typeof(PopupLoginHandler), default(Command), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerLoginLogoutOPCommandParameterProperty =
	   BindableProperty.Create("PopupLoginHandlerLoginLogoutOPCommandParameter", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerLoginLogoutPazCommandProperty =
	   BindableProperty.Create("PopupLoginHandlerLoginLogoutPazCommand", typeof(Command), typeof(PopupLoginHandler), default(Command), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerLoginLogoutPazCommandParameterProperty =
	   BindableProperty.Create("PopupLoginHandlerLoginLogoutPazCommandParameter", typeof(string), typeof(PopupLoginHandler), default(string), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerCloseCommandProperty =
	  BindableProperty.Create("PopupLoginHandlerCloseCommand", typeof(Command), typeof(PopupLoginHandler), default(Command), BindingMode.OneWay);

		public static readonly BindableProperty PopupLoginHandlerBiometricsActiveProperty =
			BindableProperty.Create("PopupLoginHandlerBiometricsActive", typeof(bool), typeof(PopupLoginHandler), false, BindingMode.OneWay);
	}
}
