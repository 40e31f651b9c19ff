/*
 * Exception type that adds no members of its own.
 */
using System;

namespace StreamLib.Tuna
{
	public class NotReadyException:Exception
	{
	}	
}
