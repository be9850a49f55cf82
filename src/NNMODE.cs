// The interface modes NNManager switches between; every NNPanel lists the modes it shows in.
// NNManager.SetMode(string) parses these names, ignoring case.
public enum NNMODE {
	NONE,
	LOGO_INTRO,
	TITLE,
	LOGIN,
	REGISTER,
	STEAM_ERROR,
	CREATE_COOP,
	LEVELSELECT,
	INGAME_INTRO,
	INGAME_PLAYING,
	INGAME_AFTERGAME,
}
