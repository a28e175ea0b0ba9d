/*
 * Holds one social network user's profile, presence and game stats as public fields; the
 * constructor sets only the network user id, and every other field keeps its default until a
 * caller assigns it.
 */
using SharedTypes;

using UnityEngine;

public class SocialNetworkUserData {
	public string sn_uid;

	public string first_name;
	public string last_name;
	public string nickname;

	public string clanchevron;

	public int sex;

	public bool online;
	public bool inBattle;
	public bool inPatrolMode;

	public string photo;
	public bool app_user;

	public int client_id;
	public uint level;
	public double eloRating;

	public DEVICE_TYPE lastDeviceType;
	public int lastDeviceSubType;

	public SocialNetworkUserData(string snUid) {
		sn_uid = snUid;
	}
}
