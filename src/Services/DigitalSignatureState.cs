/*
 * Classifies a file signature as Microsoft-signed, signed by a trusted publisher, unsigned, or
 * unknown.
 */
namespace planet_tweaks.Services;

public enum DigitalSignatureState
{
    MicrosoftSigned,
    TrustedPublisher,
    Unsigned,
    Unknown
}
