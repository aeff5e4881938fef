/*
 * Holds the data for one alert: title, text, button labels, an optional list of choices and result
 * callbacks. Cancel starts as "OK", so a one-button alert needs only Title and Message.
 */
using System;
using System.Collections.Generic;

namespace peltanix
{
    public class DisplayAlertMessage            
    {
        public DisplayAlertMessage()
        {
            Cancel = "OK";
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
        public string Accept { get; set; }
        public List<string> Choices { get; set; }
        public Action<bool> OnCompleted { get; set; }
        public Action<string> OnActionCompleted { get; set; }
    }
}
