/*
 * Wraps Unity's Debug.Log with rich-text color and bold tags so console messages stand out. The
 * two variants that take an object message also forward an optional context object, which the
 * console uses to highlight the source.
 */
using UnityEngine;


public class FDebug {
	#region LOG
	public static void LogOrange(string str){
		Debug.Log("<color=orange>" + str + "</color>");
	}

	public static void LogRed(string str){
		Debug.Log("<color=red>" + str + "</color>");
	}

	public static void LogYellow(string str){
		Debug.Log("<color=yellow>" + str + "</color>");
	}

	public static void LogGreen(string str){
		Debug.Log("<color=green>" + str + "</color>");
	}

	public static void LogPurple(object message, Object context = null) {
		Debug.Log("<color=purple>" + message + "</color>", context);
	}

	public static void LogBlue(object message, Object context = null) {
		Debug.Log("<color=blue>" + message + "</color>", context);
	}

	public static void LogBold(string str){
		Debug.Log("<b>" + str + "</b>");
	}

	/// <summary>
	/// The bold tags enclose the color tags, so both styles apply to the whole message.
	/// </summary>
	public static void LogBoldGreen(string str){
		Debug.Log("<b><color=green>" + str + "</color></b>");
	}

	public static void LogBoldOrange(string str){
		Debug.Log("<b><color=orange>" + str + "</color></b>");
	}

	public static void LogBoldRed(string str){
		Debug.Log("<b><color=red>" + str + "</color></b>");
	}

	public static void LogBoldBlue(string str){
		Debug.Log("<b><color=blue>" + str + "</color></b>");
	}
	#endregion
}
