/*
 * Measures time for frame timing with the Windows high-resolution performance counter, falling
 * back to DateTime ticks when the counter is unavailable. Init must run first: it picks the
 * source, sets the tick rates and takes the first reading. All state is static, so each GetElapsed
 * call measures from the previous GetElapsed call made anywhere, and each variant resets the mark
 * for the other.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DXGraphics
{
    public class DXTimer
    {
        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceFrequency(ref Int64 Frequency);

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceCounter(ref Int64 Count);

        private static Int64 lLastTime = 0;
        private static Int64 lCurrentTime = 0;
        private static double dElapsedSeconds = 0;
        private static double dElapsedMilliseconds = 0;
        
        private static bool canUseHiPref = true;
        private static Int64 lTicksPerSecond = 1;
        private static Int64 lTicksPerMilliSecond = 1;
        
        public static Int64 TicksPerSecond { get { return lTicksPerSecond; } }

        public static void Init()
        {
            try
            {
                // Starting from 0 means a call that writes nothing also leads to the fallback
                // below.
                lTicksPerSecond = 0;
                QueryPerformanceFrequency(ref lTicksPerSecond);
            }
            catch (Exception) 
            {
                canUseHiPref = false; 
            }
            if (lTicksPerSecond == 0) { canUseHiPref = false; }
            // DateTime ticks are 100 ns, so the fallback rate is 10,000,000 per second.
            if (!canUseHiPref) { lTicksPerSecond = TimeSpan.TicksPerSecond; }
            // Integer division, e.g. 10,000,000 ticks per second gives 10,000 per millisecond.
            lTicksPerMilliSecond = lTicksPerSecond / 1000;
            lLastTime = getTime();
        }

        private static Int64 getTime()
        {
            Int64 time = 0;
            
            if (canUseHiPref)
            {
                QueryPerformanceCounter(ref time);
            }
            else
            {
                time = System.DateTime.Now.Ticks;
            }
            return time;
        }

        public static double GetElapsedMilliseconds()
        {
            lCurrentTime = getTime(); 
            // For example, 166,667 ticks at 10,000,000 per second give 16.6667 ms.
            dElapsedMilliseconds = ((double)(lCurrentTime - lLastTime) / (double)lTicksPerSecond) * 1000;
            lLastTime = lCurrentTime;
            return dElapsedMilliseconds;
        }

        public static double GetElapsedSeconds()
        {
            lCurrentTime = getTime();
            dElapsedSeconds = ((double)(lCurrentTime - lLastTime) / (double)lTicksPerSecond);
            lLastTime = lCurrentTime;
            return dElapsedSeconds;
        }

        public static double GetCurrentMilliseconds()
        {
            lCurrentTime = getTime();
            // The division is done in integers before the conversion to double, so the fraction is
            // lost: 25,004 ticks at 10,000 per ms give 2, not 2.5004. None of the GetCurrent
            // methods move the elapsed-time mark.
            double msTime = lCurrentTime / lTicksPerMilliSecond;
            return msTime;
        }

        public static Int64 GetCurrentMillisecondsLong()
        {
            lCurrentTime = getTime();
            Int64 msTime = lCurrentTime / lTicksPerMilliSecond;
            return msTime;
        }

        public static decimal GetCurrentMillisecondsDec()
        {
            lCurrentTime = getTime();
            // Decimal division keeps the fraction that GetCurrentMilliseconds drops.
            decimal msTime = (decimal)(lCurrentTime) / (decimal)lTicksPerMilliSecond;
            return msTime;
        }
    }
}
