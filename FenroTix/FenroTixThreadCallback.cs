/*
 * Declares an internal void callback type that takes a FenroTixThreadWorker.
 */
namespace FenroTix
{
	internal delegate void FenroTixThreadCallback(FenroTixThreadWorker worker);

}
