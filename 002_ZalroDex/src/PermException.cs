/*
 * Exception type with no message or data of its own.
 */
using System;
namespace ZalroDex
{
	public class PermException : Exception
	{
		public PermException()
		{
		}
	}
}
