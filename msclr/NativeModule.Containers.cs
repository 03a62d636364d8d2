using System;
using System.Runtime.InteropServices;

// The STL (VC10) and MFC container helpers that the module's code calls, over the same 32-bit layouts:
// a vector is begin at 0, end at 4, end of capacity at 8 and allocator at 12; a wide string keeps up to 7
// characters inline, its length at 16 and capacity at 20; a CString is one 4-byte handle.
internal partial class NativeModule
{
  /// <summary>
  /// Allocates count elements of elementSize bytes with operator new; a byte size past 32 bits is a
  /// bad_alloc.
  /// </summary>
  private static unsafe void* AllocateElements(uint count, uint elementSize)
  {
    if (uint.MaxValue / elementSize < count)
    {
      throw new OutOfMemoryException("bad allocation");
    }
    return AllocateMemory(count * elementSize);
  }

  internal static unsafe char* AllocateWideChars(uint _Count, int _Hint)
  {
    return (char*)AllocateElements(_Count, 2u);
  }

  internal static unsafe _GUID* AllocateGuids(uint _Count, int _Hint)
  {
    return (_GUID*)AllocateElements(_Count, 16u);
  }

  internal static unsafe CString* AllocateStrings(uint _Count, int _Hint)
  {
    return (CString*)AllocateElements(_Count, 4u);
  }

  private static unsafe char* GetWideStringBuffer(NativeWideString* self)
  {
    return 8u <= (uint)(*(int*)((nint)self + 20)) ? *(char**)self : (char*)self;
  }

  /// <summary>
  /// wstring::assign(right, position, count): takes at most count characters of right from position
  /// on. A position past right's end is an out_of_range error.
  /// </summary>
  internal static unsafe NativeWideString* AssignWideString(NativeWideString* self, NativeWideString* _Right, uint _Roff, uint _Count)
  {
    uint rightSize = GetSmallStringSize(_Right);
    if (rightSize < _Roff)
    {
      throw new ArgumentOutOfRangeException("_Roff", "invalid string position");
    }
    uint count = Math.Min(_Count, rightSize - _Roff);
    if (self != _Right && (uint)(*(int*)((nint)self + 20)) < count)
    {
      if (GetSmallStringMaxSize(self) < count)
      {
        throw new ArgumentException("string too long");
      }
      // The old characters are replaced, so the old buffer is freed before a larger one is taken.
      ResetSmallString(self);
      uint capacity = count | 7u;
      *(char**)self = AllocateWideChars(capacity + 1u, 0);
      *(int*)((nint)self + 20) = (int)capacity;
    }
    MoveWideChars(GetWideStringBuffer(self), GetWideStringBuffer(_Right) + _Roff, count);
    SetSmallStringSize(self, count);
    return self;
  }

  /// <summary>
  /// Two profiles are equal when every field is: the ints at 0, 8, 44 and 48, the strings at 4, 52,
  /// 56 and 60, the GUID vector at 12 and the string vector at 28.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ProfilesEqual(CaptureInterop.CSimpleProfile* self, CaptureInterop.CSimpleProfile* other)
  {
    foreach (int offset in new[] { 0, 8, 44, 48 })
    {
      if (*(int*)((nint)self + offset) != *(int*)((nint)other + offset))
      {
        return false;
      }
    }
    foreach (int offset in new[] { 4, 52, 56, 60 })
    {
      if (!StringsEqual((CString*)((nint)self + offset), (CString*)((nint)other + offset)))
      {
        return false;
      }
    }
    std.GuidVector* guids = (std.GuidVector*)((nint)self + 12);
    std.GuidVector* otherGuids = (std.GuidVector*)((nint)other + 12);
    uint guidCount = GetVectorSize(guids);
    if (guidCount != GetVectorSize(otherGuids))
    {
      return false;
    }
    for (uint index = 0; index < guidCount; index++)
    {
      if (IsEqualGUID(GetGuidAt(guids, index), GetGuidAt(otherGuids, index)) == 0)
      {
        return false;
      }
    }
    std.StringVector* strings = (std.StringVector*)((nint)self + 28);
    std.StringVector* otherStrings = (std.StringVector*)((nint)other + 28);
    uint stringCount = GetStringVectorSize(strings);
    if (stringCount != GetStringVectorSize(otherStrings))
    {
      return false;
    }
    for (uint index = 0; index < stringCount; index++)
    {
      if (!StringsEqual(GetStringAt(strings, index), GetStringAt(otherStrings, index)))
      {
        return false;
      }
    }
    return true;
  }

  private static unsafe bool StringsEqual(CString* self, CString* other)
  {
    return StringEqualsChars(self, GetStringPointer((ATL.CSimpleStringT*)other));
  }

  /// <summary>
  /// vector&lt;CString&gt;::operator=: assigns over the live strings, constructs the rest in spare
  /// capacity, or destroys everything and copies into a block of exactly the source's size.
  /// </summary>
  internal static unsafe std.StringVector* AssignStringVector(std.StringVector* self, std.StringVector* _Right)
  {
    if (self == _Right)
    {
      return self;
    }
    OrphanAllIterators((std._Container_base0*)self);
    CString* rightBegin = *(CString**)_Right;
    CString* rightEnd = *(CString**)((nint)_Right + 4);
    CString* begin = *(CString**)self;
    CString* end = *(CString**)((nint)self + 4);
    uint newCount = GetStringVectorSize(_Right);
    uint oldCount = GetStringVectorSize(self);
    if (newCount <= oldCount)
    {
      CString* newEnd = AssignStrings(rightBegin, rightEnd, begin);
      DestroyStringRange(self, newEnd, end);
      *(CString**)((nint)self + 4) = newEnd;
    }
    else if (newCount <= GetStringVectorCapacity(self))
    {
      CString* middle = (CString*)((nint)rightBegin + (nint)(oldCount * 4u));
      AssignStrings(rightBegin, middle, begin);
      *(CString**)((nint)self + 4) = UninitCopyHandleRange(self, middle, rightEnd, end);
    }
    else
    {
      DestroyStringVector(self);
      if (GetMaxStringVectorSize(self) < newCount)
      {
        throw new ArgumentException("vector<T> too long");
      }
      CString* block = AllocateStrings(newCount, 0);
      *(CString**)self = block;
      *(CString**)((nint)self + 4) = block;
      *(CString**)((nint)self + 8) = (CString*)((nint)block + (nint)(newCount * 4u));
      *(CString**)((nint)self + 4) = UninitCopyHandleRange(self, rightBegin, rightEnd, block);
    }
    return self;
  }

  private static unsafe CString* AssignStrings(CString* first, CString* last, CString* destination)
  {
    for (; first != last; first++, destination++)
    {
      AssignString2(destination, first);
    }
    return destination;
  }

  /// <summary>
  /// vector&lt;GUID&gt;::clear: GUIDs need no destruction, so the end moves back to the begin.
  /// </summary>
  internal static unsafe void ClearGuidVector(std.GuidVector* self)
  {
    *(int*)((nint)self + 4) = *(int*)self;
  }

  /// <summary>
  /// vector&lt;GUID&gt;::_Buy: starts empty, and for a non-zero count takes a block of exactly that
  /// many GUIDs. Returns false for a count of 0; a count past the maximum is a length_error.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool AllocateGuidVector(std.GuidVector* self, uint _Capacity)
  {
    ResetVectorBase(self);
    if (_Capacity == 0)
    {
      return false;
    }
    if (GetMaxVectorSize(self) < _Capacity)
    {
      throw new ArgumentException("vector<T> too long");
    }
    _GUID* block = AllocateGuidArray((GuidAllocator*)((nint)self + 12), _Capacity);
    *(_GUID**)self = block;
    *(_GUID**)((nint)self + 4) = block;
    *(_GUID**)((nint)self + 8) = (_GUID*)((nint)block + (nint)(_Capacity * 16u));
    return true;
  }

  /// <summary>std::copy over GUIDs: returns the end of the written range.</summary>
  internal static unsafe _GUID* CopyGuids(_GUID* _First, _GUID* _Last, _GUID* _Dest)
  {
    uint bytes = (uint)((nint)_Last - (nint)_First);
    memmove(_Dest, _First, bytes);
    return (_GUID*)((nint)_Dest + (nint)bytes);
  }

  internal static unsafe _GUID* UninitializedCopyGuidIteratorRange(std.GuidVectorIterator _First, std.GuidVectorIterator _Last, _GUID* _Dest, GuidAllocator* _Al, std._Nonscalar_ptr_iterator_tag _Cat)
  {
    return UninitializedCopyGuidRange(*(_GUID**)&_First, *(_GUID**)&_Last, _Dest, _Al, _Cat);
  }

  /// <summary>Copies GUIDs into raw memory: returns the end of the written range.</summary>
  internal static unsafe _GUID* UninitializedCopyGuidRange(_GUID* _First, _GUID* _Last, _GUID* _Dest, GuidAllocator* _Al, std._Nonscalar_ptr_iterator_tag _Cat)
  {
    return CopyGuids(_First, _Last, _Dest);
  }

  internal static unsafe CString* UninitializedCopyStringIteratorRange(std.StringVectorIterator _First, std.StringVectorIterator _Last, CString* _Dest, StringAllocator* _Al, std._Nonscalar_ptr_iterator_tag _Cat)
  {
    return UninitializedCopyStringRange(*(CString**)&_First, *(CString**)&_Last, _Dest, _Al, _Cat);
  }

  /// <summary>
  /// Copy-constructs CStrings into raw memory; if one copy fails, the strings already made are
  /// released before the error goes on.
  /// </summary>
  internal static unsafe CString* UninitializedCopyStringRange(CString* _First, CString* _Last, CString* _Dest, StringAllocator* _Al, std._Nonscalar_ptr_iterator_tag _Cat)
  {
    CString* next = _Dest;
    try
    {
      for (; _First != _Last; _First++, next++)
      {
        CopyConstructString(next, _First);
      }
    }
    catch
    {
      DestroyHandleRange(_Dest, next, _Al);
      throw;
    }
    return next;
  }

  /// <summary>
  /// CArray&lt;AudioDevice&gt;::SetSize. The array is the data pointer at 4, the size at 8, the
  /// allocated size at 12 and the growth step at 16, of 8-byte elements. Growing past the allocated
  /// size takes a larger block (by the growth step, or by an eighth of the size between 4 and 1024
  /// when the step is 0) and moves the elements over.
  /// </summary>
  internal static unsafe void SetAudioDeviceArraySize(AudioDeviceArray* self, int nNewSize, int nGrowBy)
  {
    if (nNewSize < 0)
    {
      AfxThrowInvalidArgException();
    }
    if (nGrowBy >= 0)
    {
      *(int*)((nint)self + 16) = nGrowBy;
    }
    byte* data = *(byte**)((nint)self + 4);
    int size = *(int*)((nint)self + 8);
    int maxSize = *(int*)((nint)self + 12);
    if (nNewSize == 0)
    {
      if (data != null)
      {
        DestroyAudioDevices(data, 0, size);
        FreeBuffer(data);
        *(byte**)((nint)self + 4) = null;
      }
      *(int*)((nint)self + 8) = 0;
      *(int*)((nint)self + 12) = 0;
    }
    else if (data == null)
    {
      int allocated = Math.Max(nNewSize, *(int*)((nint)self + 16));
      data = AllocateAudioDevices(allocated);
      ConstructAudioDevices(data, 0, nNewSize);
      *(byte**)((nint)self + 4) = data;
      *(int*)((nint)self + 8) = nNewSize;
      *(int*)((nint)self + 12) = allocated;
    }
    else if (nNewSize <= maxSize)
    {
      if (nNewSize > size)
      {
        ConstructAudioDevices(data, size, nNewSize);
      }
      else
      {
        DestroyAudioDevices(data, nNewSize, size);
      }
      *(int*)((nint)self + 8) = nNewSize;
    }
    else
    {
      int growBy = *(int*)((nint)self + 16);
      if (growBy == 0)
      {
        growBy = Math.Min(1024, Math.Max(4, size / 8));
      }
      int newMax = Math.Max(nNewSize, maxSize + growBy);
      byte* newData = AllocateAudioDevices(newMax);
      memmove(newData, data, (uint)size * 8u);
      ConstructAudioDevices(newData, size, nNewSize);
      FreeBuffer(data);
      *(byte**)((nint)self + 4) = newData;
      *(int*)((nint)self + 8) = nNewSize;
      *(int*)((nint)self + 12) = newMax;
    }
  }

  private static unsafe byte* AllocateAudioDevices(int count)
  {
    byte* data = (byte*)AllocateRaw((uint)count * 8u);
    for (int offset = 0; offset < count * 8; offset += 4)
    {
      *(int*)(data + offset) = 0;
    }
    return data;
  }

  private static unsafe void ConstructAudioDevices(byte* data, int first, int last)
  {
    for (int index = first; index < last; index++)
    {
      ConstructAudioDevice((AudioDevice*)(data + index * 8));
    }
  }

  private static unsafe void DestroyAudioDevices(byte* data, int first, int last)
  {
    for (int index = first; index < last; index++)
    {
      DestroyAudioDevice((AudioDevice*)(data + index * 8));
    }
  }
}
