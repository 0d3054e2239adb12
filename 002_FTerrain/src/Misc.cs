/*
 * Option sets for Android-side features: camera capture and image format, dialog results, months,
 * permissions, activity results, in-app billing, ad banner sizes, license checks, plus-one button
 * styling, social providers and push services.
 */
using UnityEngine;

public enum AndroidCameraImageFormat
{
    JPG,
    PNG
}

public enum AndroidDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED,
    CLOSED
}

/// <summary>
/// JANUARY is 0 and DECEMBER 11, so a month numbered from 1 needs 1 subtracted first, e.g. 3
/// becomes MARCH.
/// </summary>
public enum AndroidMonth
{
    JANUARY, 
    FEBRUARY, 
    MARCH, 
    APRIL, 
    MAY, 
    JUNE, 
    JULY, 
    AUGUST, 
    SEPTEMBER, 
    OCTOBER, 
    NOVEMBER, 
    DECEMBER
}



/// <summary>
/// Granted is 0 and denied -1, so a default-initialised field reads as granted.
/// </summary>
public enum AN_PermissionState {
    PERMISSION_GRANTED = 0,
    PERMISSION_DENIED = -1
}

/// <summary>
/// Same numbers as the first three GP_GamesActivityResultCodes: OK -1, canceled 0, first user 1.
/// </summary>
public enum AdroidActivityResultCodes {
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1
}

public enum AN_CameraCaptureType {
    Thumbnail,
    FullSizePhoto
}

public enum GADInAppResolution
{
    RESOLUTION_SUCCESS,
    RESOLUTION_FAILURE,
    RESOLUTION_INVALID_PRODUCT,
    RESOLUTION_CANCELLED
}

	/// <summary>
	/// BANNER is set to 1 and the rest follow, MEDIUM_RECTANGLE reaching 5; 0 names no member.
	/// </summary>
	public enum GADBannerSize {
		BANNER = 1,
		SMART_BANNER,
		FULL_BANNER,

		LEADERBOARD,
		MEDIUM_RECTANGLE,
	}

public enum AN_LicenseRequestResult {
    RESULT_LICENSED,
    RESULT_RETRY,
    RESULT_NOT_LICENSED,
    ERROR_CHECK_IN_PROGRESS,
    ERROR_INVALID_PACKAGE_NAME,
    ERROR_INVALID_PUBLIC_KEY,
    ERROR_MISSING_PERMISSION,
    ERROR_NON_MATCHING_UID,
    ERROR_NOT_MARKET_MANAGED,
    ERROR_UNKNOWN
}

/// <summary>
/// Yes is 0 and No 1, the reverse of the usual false-0, true-1 order, so a default field reads Yes.
/// </summary>
public enum AN_Bool {
    Yes,
    No
}

/*
 * PlusOne Button annotation options: indicating whether to include either
 * the annotation bubble besides the button, or the inline via extra text
 * besides the button.
 */
public enum AN_PlusBtnAnnotation {
    ANNOTATION_NONE,
    ANNOTATION_BUBBLE,
    ANNOTATION_INLINE
}

/*
 * Options for setting the size of the plus one button.
 */
public enum AN_PlusBtnSize {
    SIZE_SMALL,
    SIZE_MEDIUM,
    SIZE_TALL,
    SIZE_STANDARD
}

public enum AN_SoomlaSocialProvider {
    FACEBOOK = 1,
    TWITTER  = 2,
    GOOGLE   = 3,
    INSTAGRAM = 4
}

/// <summary>
/// Values run 1 to 4, so 0 names no event.
/// </summary>
public enum AN_SoomlaEventType {
    SOOMLA_EVENT_STARTED  = 1,
    SOOMLA_EVENT_FINISHED = 2,
    SOOMLA_EVENT_CNACELED = 3,
    SOOMLA_EVENT_FAILED   = 4
}

public enum AN_InAppType {    
    Consumable,
    NonConsumable,
    Subscription
}

public enum AN_PushNotificationService {
    Google,
    OneSignal,
    Parse
}
