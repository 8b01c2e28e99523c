/*
 * Installs one AppDomain AssemblyResolve handler that answers any failed load whose name contains
 * "MediaExchange" with the assembly of the type first passed to SetHook.
 */
using System;
using System.Reflection;

namespace Obvivia.Interfaces.MediaExchange
{
	public static class AssemblyResolver
	{
		private static bool bHooked = false;
		private static Assembly assm = null;
		
		public static void SetHook( Type Target )
		{
			// Later calls return at once, so the handler is added only once and keeps the first
			// assembly.
			if ( bHooked )
				return;
			bHooked = true;
			assm = Target.Assembly;
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler( HandleAssemblyResolve );
		}

		public static Assembly HandleAssemblyResolve( object sender, ResolveEventArgs args )
		{
			if ( args.Name.Contains( "MediaExchange" ) )
				return assm;

			return null;
		}
	}
}
