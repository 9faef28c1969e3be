/*
 * Marker exceptions that Secrets.IsSecretExists throws and catches itself in order to return
 * false.
 */
namespace Peltetra.Auth;

public class SecretsFileDoesntExistException : Exception { }

public class RefreshTokenIsEmptyException : Exception { }
