/*
 * Maps each NotificationsID to a string in Notifications by its enum value, so the array order
 * must follow the enum order. The overloads that take a value replace every "%" with the number.
 * The three-digit form pads shorter numbers with leading underscores, so 7 becomes "__7".
 */
using UnityEngine;

[System.Serializable]
public class LocalizedTexts {
	public enum NotificationsID {
		LANDING_SKIPPED = 0,
		X_BONUS_POINTS,
		CRASH_LANDING,
		X_DAMAGE_POINTS,
		LEVEL_COMPLETE,
		ACCURACY_X,
		GOOD_HUNT,
		TUTORIAL_SLIDE_UP,
		TUTORIAL_SLIDE_DOWN,
		TUTORIAL_USE_VOLUME_BUTTON,
		TUTORIAL_COMPLETE,
		TUTORIAL_MOVE,
		TUTORIAL_DROP_BOMB,
		CREDIT_CLEARED,
        HIDDEN_REWARD,
		AD_LESS_OFTEN
	}

	[Multiline(3)]
	public string[] Notifications;

    public string getText(NotificationsID notifId){
		return Notifications[(int) notifId];
	}

	public string getText(NotificationsID notifId, int value){
		return Notifications[(int) notifId].Replace("%", value.ToString());
	}

	public string getText(NotificationsID notifId, int value, bool use3Digits){
		string digitsVal = value.ToString();
		if(use3Digits && digitsVal.Length < 3) {
			digitsVal = digitsVal.PadLeft(3, '_');
		}
		return Notifications[(int) notifId].Replace("%", digitsVal);
	}
}
