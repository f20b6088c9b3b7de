/*
 * Wraps another stream and passes every overridden member straight to it, so reads, writes,
 * seeking, async calls and Close all act on the stream held in s_. Derived classes can swap that
 * stream with SetInnerStream, which closes the old one first.
 */
using System;
using System.IO;

namespace Units {

   /// <summary>
   /// This class provides a stream that forwards every call, closing included,
   /// to an inner stream.
   /// </summary>
   public class DelegatingStream : Stream {

      #region Properties

      public Stream InnerStream {
         get { return s_; }
      }

      #endregion

      #region Inherited from Stream

      public override bool CanRead {
         get { return s_.CanRead; }
      }
        
      public override bool CanSeek {
         get { return s_.CanSeek; }
      }
        
      public override bool CanWrite {
         get { return s_.CanWrite;  }
      }

      public override long Length {
         get { return s_.Length;    }
      }

      public override long Position {
         get { return s_.Position;  }
         set { s_.Position = value;       }
      }

      /// <summary>
      /// Close is forwarded as well, so closing the wrapper closes the inner stream; the wrapper
      /// holds no state of its own to release.
      /// </summary>
      public override void Close() { s_.Close(); }
    
      /// <summary>
      /// The async pair is forwarded, so an IAsyncResult from BeginRead or BeginWrite has to be
      /// ended on the same inner stream, meaning SetInnerStream should not be called in between.
      /// </summary>
      public override IAsyncResult BeginRead(
         Byte[] array, 
         int offset,
         int numBytes, 
         AsyncCallback userCallback,
         Object stateObject) 
      { 
         return s_.BeginRead(array, offset, numBytes, userCallback, stateObject); 
      }
    
      public override IAsyncResult BeginWrite(
         Byte[] array, 
         int offset,
         int numBytes,
         AsyncCallback userCallback,
         Object stateObject) 
      {
         return s_.BeginWrite(array, offset, numBytes, userCallback, stateObject);  
      }
    
      public override int EndRead(IAsyncResult asyncResult) { return s_.EndRead(asyncResult);  }
    
      public override void EndWrite(IAsyncResult asyncResult) { s_.EndWrite(asyncResult);  }
    
      public override void Flush() { s_.Flush(); }

      public override int Read(Byte[] array, int offset, int count) { return s_.Read(array, offset, count);  }

      public override int ReadByte() { return s_.ReadByte(); }

      public override long Seek(long offset, SeekOrigin origin) { return s_.Seek(offset, origin);  }
    
      public override void SetLength(long value) { s_.SetLength(value);  }

      public override void Write(Byte[] array, int offset, int count) { s_.Write(array, offset, count);    }

      public override void WriteByte(Byte value) { s_.WriteByte(value);  }

      #endregion Inherited from Stream

      #region Construction

      /// <summary>
      /// Creates an instance of a DelegatingStream object
      /// </summary>
      /// <param name="s_">Stream to forward calls to</param>
      public DelegatingStream(Stream s_) {    this.s_ = s_;  }

      /// <summary>
      /// Sets the stream, closing the previous one
      /// </summary>
      /// <param name="Stream__">Stream to set s_ to</param>
      protected void SetInnerStream(Stream Stream__) {
         // The previous stream is closed before it is replaced, so a derived class must not keep
         // using it afterwards; a null current stream is skipped.
         if( null != s_) s_.Close();
         s_ = Stream__;
      }

      /// <summary>
      /// The only state: every member above reads it on each call, so after SetInnerStream they all
      /// act on the new stream.
      /// </summary>
      Stream s_;

      #endregion Construction
   }
}
