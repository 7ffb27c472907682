/*
 * Holds one FLibLogging instance, created with a back-reference to this provider and, through the
 * second constructor, given an event log name; the Logging property lets callers replace it.
 */
using System;

namespace FuncLib
{
    public sealed class FLibProvider
    {
		private FLibLogging m_logging;
                
        public FLibProvider()
        {
            m_logging = new FLibLogging(this);
        }
        public FLibProvider(String EventLogName)
        {
            m_logging = new FLibLogging(this);
            m_logging.EventLogName = EventLogName;
        }

        public FLibLogging Logging
        {
            get { return m_logging; }
            set { m_logging = value; }
        }
    }
}
