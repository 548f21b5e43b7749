/*
 * AddHeader writes a titled block before the old/new id pairs: two blank lines, the title, a rule
 * and an [Old]-[New] caption. The XML pair writes fixed words.
 */
using System;
using log4net;
using Console = System.Console;

namespace Welletec.Pilot.Converter.Tools
{
	internal static class LogExtensions
	{
		public static void AddHeader(this ILog logger, string header)
		{
			logger.InfoFormat("");
			logger.InfoFormat("");
			logger.InfoFormat(header);
			logger.InfoFormat("---------------");
			logger.InfoFormat("[Old]-[New]");
			logger.InfoFormat("");
		}

		public static void AddXmlHeader(this ILog logger)
		{
			logger.InfoFormat("header");
		}
	    public static void AddXmlFooter(this ILog logger)
	    {
	        logger.InfoFormat("footer");
	    }
    }
}
