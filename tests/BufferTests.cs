/*
 * Checks that Buffer reads values back in the order and widths they were written, and that
 * readString rejects a stored char count that is negative or runs past the end of the bytes.
 */
using System;
using Xunit;

public class BufferTests {

	[Fact]
	public void ValuesReadBackInOrder()
	{
		Buffer writer = new Buffer();
		writer.writeBool(true);
		writer.writeInt(-7);
		writer.writeFloat(1.5f);
		writer.writeChar('z');
		writer.writeString("ab");
		// A string takes a 4-byte count plus 2 bytes per char, so "ab" takes 4 + 2 × 2 = 8.
		Assert.Equal(1 + 4 + 4 + 2 + 8, writer.getLength());

		Buffer reader = new Buffer(writer.getArray());
		Assert.True(reader.readBool());
		Assert.Equal(-7, reader.readInt());
		Assert.Equal(1.5f, reader.readFloat());
		Assert.Equal('z', reader.readChar());
		Assert.Equal("ab", reader.readString());
		Assert.Equal(writer.getLength(), reader.getLength());
	}

	[Fact]
	public void ReadStringRefusesCountThatCannotFit()
	{
		// 1024 - 4 bytes leave room for 510 chars.
		Assert.Equal(new string('\0', 510), StringWithCount(510).readString());
		// 511 chars would need 4 + 511 × 2 = 1026 bytes.
		Assert.Throws<ArgumentOutOfRangeException>(() => StringWithCount(511).readString());
		Assert.Throws<ArgumentOutOfRangeException>(() => StringWithCount(-1).readString());
	}

	private static Buffer StringWithCount(int count)
	{
		Buffer writer = new Buffer();
		writer.writeInt(count);
		return new Buffer(writer.getArray());
	}
}
