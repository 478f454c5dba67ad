// Stand-in for ScriptHookVDotNet v3's GTA.Native: native calls are answered by the stand-in's
// world (StandIn.Native).
using System;

namespace GTA.Native
{
	public static class Function
	{
		public static void Call(Hash hash, params InputArgument[] arguments)
		{
			StandIn.Native(hash, arguments);
		}

		public static T Call<T>(Hash hash, params InputArgument[] arguments)
		{
			object result = StandIn.Native(hash, arguments);
			if (result == null)
			{
				return default(T);
			}
			if (result is T)
			{
				return (T)result;
			}
			// Unlike ScriptHookVDotNet, which reads the native's raw return value as T, a
			// mismatched result is converted here with Convert.ChangeType.
			return (T)Convert.ChangeType(result, typeof(T));
		}
	}

	public class InputArgument
	{
		internal InputArgument(object value)
		{
			Value = value;
		}

		internal object Value { get; set; }

		public static implicit operator InputArgument(bool value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(int value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(uint value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(float value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(double value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(string value)
		{
			return new InputArgument(value);
		}

		public static implicit operator InputArgument(Entity value)
		{
			return new InputArgument(value);
		}

		public static unsafe implicit operator InputArgument(void* value)
		{
			return new InputArgument(new IntPtr(value));
		}
	}

	public class OutputArgument : InputArgument
	{
		public OutputArgument() : base(null)
		{
		}

		public T GetResult<T>()
		{
			return Value == null ? default(T) : (T)Value;
		}
	}
}
