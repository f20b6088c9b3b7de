/*
 * Fans each logging call out to an ordered list of child IDetailedLogger instances, so one logger
 * reference can feed several logs. Children are called one after another in the order they were
 * added, and each level flag reports true when at least one child has that level enabled. All
 * logging members are explicit interface implementations, so callers reach them through an ILogger
 * or IDetailedLogger reference. ILoggerParent lists the children, and GetLeafLoggers uses it to
 * flatten nested MultiLoggers into the loggers that do the actual writing.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Diagnostics
{
	/// <summary>
	/// A logger implementation that writes outputs to an array of other loggers, effectively allowing multiple
	/// logs from a single class.
	/// </summary>
	public class MultiLogger : IDetailedLogger, ILoggerParent
	{
		/// <summary>
		/// Holds the children in call order. The same instance may appear more than once, and it
		/// then receives each message once per occurrence.
		/// </summary>
		private List<IDetailedLogger> m_childLoggers = new List<IDetailedLogger>();

		public MultiLogger()
		{
		}

		public MultiLogger( IDetailedLogger childLogger )
		{
			this.AddLogger( childLogger );
		}

		public MultiLogger( IDetailedLogger childLogger1, IDetailedLogger childLogger2 )
		{
			this.AddLogger( childLogger1 );
			this.AddLogger( childLogger2 );
		}

		/// <summary>
		/// Adds the loggers in array order. A null array throws on Length. A null element throws
		/// ArgumentNullException from AddLogger after the earlier elements have already been added.
		/// </summary>
		public MultiLogger( IDetailedLogger[] childLoggers )
		{
			for( int i = 0; i < childLoggers.Length; i++ )
			{
				this.AddLogger( childLoggers[i] );
			}
		}

		/// <summary>
		/// Rejects null so that the forwarding loops never need to check for it. Duplicates are not
		/// checked.
		/// </summary>
		public void AddLogger( IDetailedLogger childLogger )
		{
			if( childLogger == null )
				throw new ArgumentNullException();

			this.m_childLoggers.Add( childLogger );
		}

		/// <summary>
		/// Removes only the first matching occurrence. An instance that is not in the list is
		/// ignored without error.
		/// </summary>
		public void RemoveLogger( IDetailedLogger childLogger )
		{
			this.m_childLoggers.Remove( childLogger );
		}
	
		#region IDetailedLogger Members

		/// <summary>
		/// Forwards synchronously to each child in list order. An exception thrown by one child
		/// ends the loop, so the later children miss that message.
		/// </summary>
		void IDetailedLogger.Debug(string message,string detailsText)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				logger.Debug( message, detailsText );
			}
		}

		void IDetailedLogger.Info(string message,string detailsText)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				logger.Info( message, detailsText );
			}
		}

		void IDetailedLogger.Warn(string message,string detailsText)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				logger.Warn( message, detailsText );
			}
		}
		
		void IDetailedLogger.Error(string message,string detailsText)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				logger.Error( message, detailsText );
			}
		}
		
		void IDetailedLogger.Fatal(string message,string detailsText)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				logger.Fatal( message, detailsText );
			}
		}

		#endregion

		#region ILogger Members

		#region Simple Logging Methods

		/// <summary>
		/// The cast binds each call to the ILogger member explicitly. With an empty list, every
		/// forwarding method does nothing.
		/// </summary>
		void ILogger.Debug(string message,Exception t)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Debug( message, t );
			}
		}


		void ILogger.Debug(string message)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Debug( message );
			}
		}
			
		void ILogger.Info(string message,Exception t)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Info( message, t );
			}
		}
			
		void ILogger.Info(string message)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Info( message );
			}
		}

		void ILogger.Warn(string message,Exception t)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Warn( message, t );
			}
		}
			
		void ILogger.Warn(string message)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Warn( message );
			}
		}
			
		void ILogger.Error(string message,Exception t)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Error( message, t );
			}
		}
			
		void ILogger.Error(string message)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Error( message );
			}
		}
			
		void ILogger.Fatal(string message,Exception t)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Fatal( message, t );
			}
		}
			
		void ILogger.Fatal(string message)
		{
			foreach( IDetailedLogger logger in m_childLoggers )
			{
				((ILogger)logger).Fatal( message );
			}
		}
		
		#endregion
		#region Loglevels

		/// <summary>
		/// ORs the flags of all children without stopping early: flags false, true, false give
		/// true. An empty list gives false, so a MultiLogger with no children reports every level
		/// as disabled.
		/// </summary>
		bool ILogger.IsDebugEnabled
		{
			get
			{
				bool enable = false;
				foreach( IDetailedLogger logger in m_childLoggers )
				{
					enable |= logger.IsDebugEnabled;
				}
				return enable;
			}
		}

		bool ILogger.IsInfoEnabled
		{
			get
			{
				bool enable = false;
				foreach( IDetailedLogger logger in m_childLoggers )
				{
					enable |= logger.IsInfoEnabled;
				}
				return enable;
			}
		}

		bool ILogger.IsWarnEnabled
		{
				get
				{
					bool enable = false;
					foreach( IDetailedLogger logger in m_childLoggers )
					{
						enable |= logger.IsWarnEnabled;
					}
					return enable;
				}
		}		

		bool ILogger.IsErrorEnabled
		{
				get
				{
					bool enable = false;
					foreach( IDetailedLogger logger in m_childLoggers )
					{
						enable |= logger.IsErrorEnabled;
					}
					return enable;
				}
		}		

		bool ILogger.IsFatalEnabled
		{
				get
				{
					bool enable = false;
					foreach( IDetailedLogger logger in m_childLoggers )
					{
						enable |= logger.IsFatalEnabled;
					}
					return enable;
				}
		}		
		#endregion

		#endregion

		#region ILoggerParent Members

		/// <summary>
		/// Returns a new array on each call, so callers may change it without affecting this
		/// logger's list.
		/// </summary>
		IDetailedLogger[] ILoggerParent.ChildLoggers
		{
			get{return m_childLoggers.ToArray();}
		}

        #endregion

        /// <summary>
        /// Retrieves the leaf child loggers of the given logger.
        /// </summary>
        /// <param name="logger">The logger to get the leaf child loggers of.</param>
        /// <returns>An array of loggers.</returns>
        /// <remarks>If the given logger doesn't have any child loggers it returns itself. If it has child loggers and these
        /// child loggers don't have any child loggers themselves, it returns the child loggers. If the immediate child loggers also have child loggers
        /// it returns their leafs, which may include the immediate child loggers (if they have no child loggers). </remarks>
        public static IDetailedLogger[] GetLeafLoggers(IDetailedLogger logger)
        {
            // Recurses through ILoggerParent. A logger that is not a parent is a leaf and is
            // returned alone, while a parent contributes only its children's leaves, in order.
            // Example: a MultiLogger holding A and another MultiLogger with B and C yields [A, B,
            // C]; a parent with no children yields an empty array.
            ILoggerParent asParent = logger as ILoggerParent;
            if (asParent == null)
                return new IDetailedLogger[] { logger };

            IDetailedLogger[] childLoggers = asParent.ChildLoggers;
            List<IDetailedLogger> list = new List<IDetailedLogger>();
            for(int i = 0; i < childLoggers.Length; i++)
            {
                IDetailedLogger[] loggers = MultiLogger.GetLeafLoggers(childLoggers[i]);
                list.AddRange(loggers);
            }

            return list.ToArray();
        }
	}
}
