/*
 * Serializes values into a byte array with System.BitConverter and reads them back in the same
 * order. One cursor serves both writing and reading. Each write copies the value's bytes at the
 * cursor and advances it, so getLength reports bytes written. Each read advances the cursor by the
 * type's fixed size. Strings are an int count followed by two bytes per char.
 */
using UnityEngine;

public class Buffer {

	private int index;
	private byte[] array;

	public Buffer()
	{
		this.array = new byte[1024];
		this.index = 0;
	}

	/// <summary>
	/// Wraps the given array as is and starts the cursor at zero, ready for reading.
	/// </summary>
	public Buffer(byte[] array)
	{
		this.array = array;
		this.index = 0;
	}

	public byte[] getArray()
	{
		return this.array;
	}

	public int getLength()
	{
		return this.index;
	}

	public void writeBool(bool value)
	{
		byte[] bytes = System.BitConverter.GetBytes(value);
		for(int i = 0; i < bytes.Length; i++)
		{
			this.array[this.index + i] = bytes[i];
		}
		this.index += bytes.Length;
	}

	public void writeInt(int value)
	{
		byte[] bytes = System.BitConverter.GetBytes(value);
		// Writing past the array's end throws, so all writes together must fit the capacity, 1024
		// bytes with the default constructor.
		for(int i = 0; i < bytes.Length; i++)
		{
			this.array[this.index + i] = bytes[i];
		}
		this.index += bytes.Length;
	}

	public void writeFloat(float value)
	{
		byte[] bytes = System.BitConverter.GetBytes(value);
		for(int i = 0; i < bytes.Length; i++)
		{
			this.array[this.index + i] = bytes[i];
		}
		this.index += bytes.Length;
	}

	public void writeChar(char value)
	{
		byte[] bytes = System.BitConverter.GetBytes(value);
		for(int i = 0; i < bytes.Length; i++)
		{
			this.array[this.index + i] = bytes[i];
		}
		this.index += bytes.Length;
	}

	public void writeString(string value)
	{
		this.writeInt(value.Length);
		foreach(char character in value)
		{
			this.writeChar(character);
		}
	}

	public bool readBool()
	{
		bool value = System.BitConverter.ToBoolean(this.array, this.index);
		this.index += 1;
		return value;
	}

	public int readInt()
	{
		int value = System.BitConverter.ToInt32(this.array, this.index);
		this.index += 4;
		return value;
	}

	public float readFloat()
	{
		float value = System.BitConverter.ToSingle(this.array, this.index);
		this.index += 4;
		return value;
	}

	public char readChar()
	{
		char value = System.BitConverter.ToChar(this.array, this.index);
		this.index += 2;
		return value;
	}

	public string readString()
	{
		int length = this.readInt();
		// The count is checked against the bytes left, at two per char: in a 1024-byte array with
		// the cursor at 8, at most 508 chars pass.
		if(length < 0 || length > (this.array.Length - this.index) / 2)
		{
			throw new System.ArgumentOutOfRangeException("length");
		}
		char[] chars = new char[length];
		for(int i = 0; i < length; i++)
		{
			chars[i] = this.readChar();
		}
		return new string(chars);
	}
}
