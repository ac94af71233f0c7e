/*
 * Validates a port number entered as text and rejects one that a TCP listener on this machine
 * already uses. Checks run in order: any character from IllegalEntries, text that does not parse
 * as an unsigned 16-bit number, port 0, then a lookup among active TCP listeners; the first
 * failure wins. IllegalEntries must be set, because it is enumerated on every call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using Daldarix.LocalizationResources.BasicControlsResources;

namespace Daldarix.UI.Validation
{
    public class PortValidationRule : ValidationRule
    {
        public string IllegalEntries { get; set; }
        ushort min = 1;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {

            bool isPortInUse = false;
            // Null or empty input skips parsing, so port keeps this starting value of 1 and is
            // then checked exactly like an entered 1.
            ushort port = min;
            var input = (string)value;

            foreach (var c in IllegalEntries)
            {
                if (input != null && input.Contains(c))
                {
                    return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);    
                }
            }


            // ushort.TryParse accepts only 0 to 65535, so "70000" or "-5" fails here.
            if (!String.IsNullOrEmpty(input) && !ushort.TryParse(value.ToString(), out port))
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);
            }

            if (port < min)
            {
                return new ValidationResult(false, BasicControlsResource.NumberStringValidationRule_Invalid_Number_Message);
            }

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            // A snapshot taken at validation time that covers listening TCP endpoints only, not
            // established connections or UDP ports.
            IPEndPoint[] tcpListenEndPoints = ipGlobalProperties.GetActiveTcpListeners();


            foreach (var listenPort in tcpListenEndPoints)
            {
                if (listenPort.Port == port)
                {
                    isPortInUse = true;
                    break;
                }
            }

            if (isPortInUse)
            {
                return new ValidationResult(false, BasicControlsResource.Entered_Port_Not_Available);
            }           
            
            return ValidationResult.ValidResult;
        }
    }



}
