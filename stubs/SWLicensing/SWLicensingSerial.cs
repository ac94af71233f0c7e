// Stand-in for the serial-number record of the SWLicensing library: the stand-in library never hands one out.
namespace SWLicensing
{
    public class SWLicensingSerial
    {
        public string SerialNumber { get; set; }

        public bool StudentEdition { get; set; }

        public bool EducationEdition { get; set; }
    }
}
