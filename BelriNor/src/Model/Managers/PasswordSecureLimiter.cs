/*
 * Limits repeated failed password attempts. Callers count each failure with AddAttemptNum and then
 * call SetLimitedParam, which starts a stopwatch once the count reaches the threshold. IsLimited
 * reports true until that stopwatch passes the time limit. A null stopwatch means no limit is
 * active, and ClearLimitedParam resets both the count and the stopwatch.
 */
namespace BelriNor.Model.Managers
{
    public class PasswordSecureLimiter
    {
        private readonly int attemptErrorNum;
        private readonly int limitedTimeMSec;
        private int attemptNum;

        private System.Diagnostics.Stopwatch currentLimitedTimes;

        public PasswordSecureLimiter(int attemptErrorNum, int limitedTimeMSec)
        {
            this.attemptErrorNum = attemptErrorNum;
            this.limitedTimeMSec = limitedTimeMSec;
        }

        public bool IsLimited
        {
            get
            {
                if (this.currentLimitedTimes == null)
                {
                    return false;
                }

                // Elapsed time equal to limitedTimeMSec still counts as limited; only a strictly
                // greater value ends the limit.
                if (this.currentLimitedTimes.ElapsedMilliseconds > this.limitedTimeMSec)
                {
                    return false;
                }

                return true;
            }
        }

        public void ClearLimitedParam()
        {
            this.attemptNum = 0;
            this.currentLimitedTimes = null;
        }

        public void AddAttemptNum()
        {
            this.attemptNum++;
        }
        
        public void SetLimitedParam()
        {
            if (this.currentLimitedTimes != null)
            {
                // The count is not reset when a limit expires, so it is still at or above the
                // threshold, and this call starts a new limit period.
                if (this.currentLimitedTimes.ElapsedMilliseconds > this.limitedTimeMSec)
                {
                    this.currentLimitedTimes.Restart();
                }

                return;
            }

            if (this.attemptNum >= this.attemptErrorNum)
            {
                this.currentLimitedTimes = new System.Diagnostics.Stopwatch();
                this.currentLimitedTimes.Start();
            }
        }
        
    }
}
