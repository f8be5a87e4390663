/*
 * User document kinds; the last two members have explicit codes 22 and 24 instead of following on.
 */
namespace ObvaTo.VelneLin.Data;

public enum UserDocumentCode
{
    Unknown,
    Passport,
    Inn,
    Snils,
    Els,
    Ipd,
    HcsId,
    UIN,
    DriverCertificate = 22, // 0x00000016
    CertificateOnVehicleRegistration = 24, // 0x00000018
}
