/*
 * Polls the connector every 0.1 seconds for the answer to one call id until non-null text arrives,
 * then stores it in response and sets complete, which callers wait on.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Common.Logger;

public class SocialNetworkConnection {
	public bool complete = false;
	public string response;
	SocialNetworkConnector _connector;

	long _id;

	public SocialNetworkConnection(SocialNetworkConnector connector, long id) {
		_connector = connector;
		_id = id;
	}

	public System.Collections.IEnumerator Complete(){		
		string res = _connector.SNGetResponse(_id);

		while (res == null) {
			yield return new WaitForSeconds(0.1f);
			res = _connector.SNGetResponse(_id);
		}

		response = res;
		complete = true;
	}
}
