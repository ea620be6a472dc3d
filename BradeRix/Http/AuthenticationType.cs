/*
 * Lists the authentication kinds an HTTP exchange may use, including a catch-all.
 */
namespace BradeRix.Http
{
	public enum AuthenticationType
	{
		None,
		Basic,
		Digest,
		Other
	}
}
