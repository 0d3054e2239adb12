/*
 * Provides the cloud server's base address and maps LorsaVex.Error codes to messages for the user.
 * The address is resolved lazily on first read: the environment variable is used when it is set
 * and non-empty, otherwise the built-in default. Trailing slashes are trimmed in either case, so
 * callers append paths that start with '/'. Assigning a value overrides the address, and assigning
 * null or empty resets it, so the next read resolves it again.
 */
using System;

/// <summary>
/// Cloud (LorsaVex) addresses and texts. The server address is a setting that points at this
/// machine: the environment variable LORSAVEX_SERVER_URL, or the value a host/test assigns,
/// default http://127.0.0.1:8640/lv (the stand-in in stubs/CloudServer listens on port 8640).
/// </summary>
public static class LorsaVexConst
{
	public const string kServerURLVariable = "LORSAVEX_SERVER_URL";
	public const string kDefaultLoginServerURLBase = "http://127.0.0.1:8640/lv";

	/// <summary>
	/// Null means not yet resolved; the getter fills it on first use.
	/// </summary>
	private static string s_LoginServerURLBase;

	/// <summary>Base of every login-server script, without a trailing '/'.</summary>
	public static string kLoginServerURLBase
	{
		get
		{
			if (s_LoginServerURLBase == null)
			{
				string url = Environment.GetEnvironmentVariable(kServerURLVariable);
				s_LoginServerURLBase = string.IsNullOrEmpty(url) ? kDefaultLoginServerURLBase : url.TrimEnd('/');
			}
			return s_LoginServerURLBase;
		}
		// Reading is not needed first: an assignment replaces whatever was resolved, or clears it
		// for a fresh lookup.
		set { s_LoginServerURLBase = string.IsNullOrEmpty(value) ? null : value.TrimEnd('/'); }
	}

	/// <summary>The server's registration page, opened in the browser.</summary>
	public static string kRegistrationFormURL
	{
		// Built on each read, so it follows any later change to the base address.
		get { return kLoginServerURLBase + "/register/form.php"; }
	}

	/// <summary>
	/// Every listed code has fixed text. Any other value falls to the default branch, which shows
	/// its number; for example, 999 gives "Unknown error (999).".
	/// </summary>
	public static string GetHumanReadableErrorDescription(LorsaVex.Error error)
	{
		switch (error)
		{
		case LorsaVex.Error.OperationSuccess:					return "Success.";
		case LorsaVex.Error.OperationFailed:					return "The operation failed.";
		case LorsaVex.Error.BadRequest:							return "The request was not valid.";
		case LorsaVex.Error.RegistrationRequired:				return "You need to register an account first.";
		case LorsaVex.Error.UnavailableUserID:					return "This user ID is not available.";
		case LorsaVex.Error.LoginRequired:						return "Please log in first.";
		case LorsaVex.Error.AuthenticationFailed:				return "Wrong user name or password.";
		case LorsaVex.Error.AccountInactive:					return "This account is not active.";
		case LorsaVex.Error.AllGameDBDown:						return "The game servers are down. Please try again later.";
		case LorsaVex.Error.AllGameDBFull:						return "The game servers are full. Please try again later.";
		case LorsaVex.Error.UnavailableEmailAddress:			return "This e-mail address is already in use.";
		case LorsaVex.Error.UnavailableUserAlias:				return "This user name is already taken.";
		case LorsaVex.Error.ServiceTemporarilyUnavailable:		return "We are having issues with our services. Please try again in a few minutes.";
		case LorsaVex.Error.ObsoleteProtocolVersion:			return "Obsolete protocol version. Please upgrade to a newer version.";
		case LorsaVex.Error.InvalidUserAlias:					return "Invalid user name. Only English letters and numbers are allowed.";
		case LorsaVex.Error.InvalidEmailAddress:				return "Invalid e-mail address.";
		case LorsaVex.Error.CloudUnavailable:					return "Not connected to the cloud.";
		case LorsaVex.Error.RequestTimedOut:					return "The request timed out.";
		case LorsaVex.Error.RequestError:						return "Could not reach the server. Please check your connection.";
		case LorsaVex.Error.ServerError:						return "The server sent a reply that could not be read.";
		case LorsaVex.Error.HashOperationFailed:				return "The password could not be processed.";
		case LorsaVex.Error.RegistrationDataIncorrect:			return "Please fill in user name, password and e-mail address.";
		case LorsaVex.Error.LoginDataRequired:					return "Please enter your user name and password.";
		case LorsaVex.Error.AuthFailedPasswordMyHaveBeenChanged:	return "Login failed: the password may have been changed.";
		default:												return string.Format("Unknown error ({0}).", (int)error);
		}
	}
}
