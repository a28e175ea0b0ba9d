/*
 * Turns calls to the hosting page into pollable connections. SNCall numbers each call, sends it
 * out and starts a polling coroutine on the returned connection. Answers come back as JSON text
 * through SNResponse, are stored by id, and are handed out once by SNGetResponse.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Common.Logger;

public class SocialNetworkConnector : MonoBehaviour {
	static readonly Logger _log = Logger.get(typeof(SocialNetworkConnector));

	long _id = 0;

  private void ExternalCall(string functionName, string callerName, string fname, object[] args, long id)
  {
    // the desktop's Facebook has no web page: FacebookApi answers in its place
    if (!(GameCore.getSocialNetworkApi().activeSocialNetworkApi is FacebookApi))
    {
      Application.ExternalCall(functionName, callerName, fname, args, id);
      return;
    }
    string ret = FacebookApi.ExternalCall("FBCall", callerName, fname, args, id); 
    SNResponse(ret);
  }

	readonly Dictionary<long, string> _responses = new Dictionary<long, string>();

	public void Start(){
	}

	public SocialNetworkConnection SNCall(string fname, params object[] args){
		// The counter is incremented before use, so the first call gets id 1, and each answer's
		// "id" must match it.
		SocialNetworkConnection conn = new SocialNetworkConnection(this, ++_id);
		_log.Debug("Call: {0} = {1}({2})", _id, fname, args);
		string callerName = gameObject.name;
		Transform p = transform.parent;
		while (p) {
			callerName = p.gameObject.name + "/" + callerName;
			p = p.parent;
		}

    ExternalCall("SNCall", callerName, fname, args, _id);
		// On the FacebookApi path the answer is already stored, so the coroutine's first poll
		// completes the connection before SNCall returns.
		StartCoroutine(conn.Complete());

		return conn;
	}
	
	public string SNGetResponse(long cid){
		string str = string.Empty;
		// TryGetValue leaves str null for an unknown id, which Complete reads as not yet answered;
		// a found answer is removed, so it is returned only once.
		if (_responses.TryGetValue (cid, out str) && str != null) {
			_responses.Remove(cid);
		}
		
		return str;
	}
	
	public void SNResponse(string str){
		_log.Debug("Response: {0}", str);
		
		if (str == "ignore")
			return;		
		
		try {
			var json = JObject.Parse(str);
			_log.Error ("Parsing SNResponse {0}", str);
			_responses[json.Value<long>("id")] = json.Value<string>("value");
		}	
		catch (Exception e) {
			_log.Error ("Error while parsing JSON: " + e.Message);
		}		
	}

	void OnApplicationQuit() {
		QuitManager.TryDo(StopAllCoroutines);
	}
}
