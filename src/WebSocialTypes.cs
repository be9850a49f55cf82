/*
 * In-memory implementations of Unity's social platform interfaces for scores, achievements,
 * leaderboards and the local user. Each property is a plain field behind a public getter and
 * setter. Leaderboard loading and authentication pass the object itself and the caller's callback
 * to WebSocial.instance. Score reporting reports success at once, while achievement progress and
 * friend loading report failure at once, none of them making a request.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;
using System.Security.Cryptography;

public class WebSocialScore : IScore
{
	public string _leaderboardID;
	public long _value;
	public DateTime _date;
	public string _formattedValue;
	public string _userID;
	public int _rank;
	
	#region IScore implementation
	/// <summary>
	/// Calls back with true straight away; nothing is sent.
	/// </summary>
	public void ReportScore(Action<bool> callback)
	{
		callback(true);
	}
	public string leaderboardID {
		get {
			return _leaderboardID;
		}
		set {
			_leaderboardID = value;
		}
	}
	public long value {
		get {
			return _value;
		}
		set {
			_value = value;
		}
	}
	public DateTime date {
		get {
			return _date;
		}
		set {
			_date = value;
		}
	}
	public string formattedValue {
		get {
			return _formattedValue;
		}
		set {
			_formattedValue = value;
		}
	}
	public string userID {
		get {
			return _userID;
		}
		set {
			_userID = value;
		}
	}
	public int rank {
		get {
			return _rank;
		}
		set {
			_rank = value;
		}
	}		
	#endregion
}

public class WebSocialAchievement : IAchievement
{
    private string _id;
    private double _percentCompleted;
    private bool _completed;
    private bool _hidden;
    private DateTime _lastReportedDate;

    #region IAchievement implementation
    /// <summary>
    /// Always reports failure immediately.
    /// </summary>
    public void ReportProgress (Action<bool> callback)
    {
        callback(false);
    }
	public string id {
        get { return _id; }
		set { _id = value; }
	}
	public double percentCompleted {
        get { return _percentCompleted; }
		set { _percentCompleted = value; }
	}
	public bool completed {
        get { return _completed; }
		set { _completed = value; }
	}
	public bool hidden {
        get { return _hidden; }
		set { _hidden = value; }
	}
	public DateTime lastReportedDate {
        get { return _lastReportedDate; }
		set { _lastReportedDate = value; }
	}
	#endregion

}

public class WebSocialLeaderboard : ILeaderboard
{
    private bool _loading;
    private string _id;
    private UserScope _userScope;
    private Range _range;
    private TimeScope _timeScope;
    private IScore _localUserScore;
    private uint _maxRange;
    private IScore[] _scores;
    private string _title;
    /// <summary>
    /// Empty body; any filter is ignored.
    /// </summary>
    public void SetUserFilter(string[] filter) {}
    /// <summary>
    /// Passes this leaderboard itself, with the id, scope, range and other fields set on it, and
    /// the callback to WebSocial.LoadScores.
    /// </summary>
    public void LoadScores(Action<bool> callback)
    {
        WebSocial.instance.LoadScores(this, callback);
    }
    #region ILeaderboard implementation
    public bool loading {
        get { return _loading; }
		set { _loading = value; }
	}
	public string id {
        get { return _id; }
		set { _id = value; }
	}
	public UserScope userScope {
        get { return _userScope; }
		set { _userScope = value; }
	}
	public Range range {
        get { return _range; }
		set { _range = value; }
	}
	public TimeScope timeScope {
        get { return _timeScope; }
		set { _timeScope = value; }
	}
	public IScore localUserScore {
        get { return _localUserScore; }
		set { _localUserScore = value; }
	}
	public uint maxRange {
        get { return _maxRange; }
		set { _maxRange = value; }
	}
	public IScore[] scores {
        get { return _scores; }
		set { _scores = value; }
	}
	public string title {
        get { return _title; }
		set { _title = value; }
	}	
	#endregion
}

public class WebSocialLocalUser : ILocalUser 
{
    /// <summary>
    /// offlineMode, diamondCode and redeemedCode go beyond ILocalUser and IUserProfile, so they are
    /// reached only through this class, not the interfaces.
    /// </summary>
    private bool _offlineMode;
    private IUserProfile[] _friends;
    private bool _authenticated;
    private bool _underage;
    private string _userName;
    private string _diamondCode;
    private string _redeemedCode;
    private string _id;
    private bool _isFriend;
    private UserState _state;
    private Texture2D _image;
    /// <summary>
    /// Both authenticate methods hand this object and the callback to WebSocial.
    /// </summary>
    public void Authenticate(Action<bool> callback)
    {
        WebSocial.instance.Authenticate(this, callback);
    }
    public void AuthenticateOffline(Action<bool> callback)
    {
        WebSocial.instance.AuthenticateOffline(this, callback);
    }
    /// <summary>
    /// Friends are never loaded here; the callback gets false at once and friends keeps whatever
    /// was set.
    /// </summary>
    public void LoadFriends(Action<bool> callback)
    {
        callback(false);
    }
    #region ILocalUser implementation
    public bool offlineMode {
        get { return _offlineMode; }
		set { _offlineMode = value; }
	}
	public IUserProfile[] friends {
        get { return _friends; }
		set { _friends = value; }
	}
	public bool authenticated {
        get { return _authenticated; }
		set { _authenticated = value; }
	}
	public bool underage {
        get { return _underage; }
		set { _underage = value; }
	}
	public string userName {
        get { return _userName; }
		set { _userName = value; }
	}
	public string diamondCode {
        get { return _diamondCode; }
		set { _diamondCode = value; }
	}	
	public string redeemedCode {
        get { return _redeemedCode; }
		set { _redeemedCode = value; }
	}
     #endregion
    #region IUserProfile implementation
	public string id {
        get { return _id; }
		set { _id = value; }
	}
	public bool isFriend {
        get { return _isFriend; }
		set { _isFriend = value; }
	}
	public UserState state {
        get { return _state; }
		set { _state = value; }
	}
	public Texture2D image {
        get { return _image; }
		set { _image = value; }
	}
    #endregion
}
