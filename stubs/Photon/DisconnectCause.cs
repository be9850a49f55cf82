// Stand-in for PUN classic's DisconnectCause, the argument of OnFailedToConnectToPhoton and OnConnectionFail.
// The local room server never fails to connect or drops the connection, so no cause is ever sent and the game
// names none.
public enum DisconnectCause
{
}
