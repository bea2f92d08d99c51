/*
 * Numbers session commands explicitly from 1, so a value of zero matches no command.
 */
namespace EvtaTo.Session
{
	public enum CrsSessionCommand
	{
		Login = 1,
		KeepAlive = 2,
		Logout = 3
	}
}
