/*
 * Exception type that carries only a message, which the NxN solver throws wrapping its failures.
 */
using System;


namespace Rendalor.Calibration
{
    public class CalException:Exception
    {
        public CalException(string text):base(text)
        {
        }
    }
}
