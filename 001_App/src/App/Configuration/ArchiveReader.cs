using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using App.Resources;

namespace App.Configuration{
	/// <summary>
	/// 缓存管理
	/// </summary>
	internal sealed class ArchiveReader:IDisposable{
		private class IndexEntry{
			public long Key;
			public long Offset;
		}
		private class DataSpan{
			public long Offset;
			public long Length;
		}

		private const int _cache_files=8;
		private int maxIndex=0;
		private FileStream stream;
		private IndexEntry[][] indexes=new IndexEntry[_cache_files][];
		private Dictionary<long,DataSpan>[] spans=new Dictionary<long,DataSpan>[_cache_files];	//已找到的文件位置
		private object syncRoot=new object();
		public ulong Fingerprint;

		/// <summary>
		/// 打开一个文件缓存
		/// </summary>
		/// <param name="path">要使用的文件</param>
		public ArchiveReader(string path){
			System.IO.FileInfo info=new System.IO.FileInfo(path);
			if(!info.Exists){
				throw new Exception(StringDecoder.LookupString922());
			}
			long length=info.Length;
			long time=info.LastWriteTime.ToFileTime();
			this.Fingerprint=ResourceCache.HashStamp(length,time);
			this.stream=new FileStream(path,FileMode.Open,FileAccess.Read);
			this.LoadIndex();
		}
		public void Dispose(){
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~ArchiveReader(){
			Dispose(false);
		}
		private bool disposed;
		private void Dispose(bool disposing){
			if(disposed){
				return;
			}
			disposed=true;
			if(stream != null){
				stream.Close();
				stream.Dispose();
				stream=null;
			}
			if(spans!=null){
				spans=null;
			}
		}

		private void LoadIndex(){
			FileStream _fs=this.stream;
			if(_fs.Length<8){
				throw new Exception(StringDecoder.LookupString924());
			}
			_fs.Seek(_fs.Length-8, SeekOrigin.Begin);
			byte[] _ve=new byte[8];
			_fs.Read(_ve,0,8);

			ulong _vl=ReadUInt64(_ve,0);
			if(_vl>(ulong)_fs.Length || _vl>(ulong)int.MaxValue){
				throw new Exception(StringDecoder.LookupString924());
			}
			long _st=_fs.Length-(long)_vl;
			_fs.Seek(_st,SeekOrigin.Begin);
			int _se=(int)_vl;
			int _sm;
			byte[] _sf=new byte[_se];
			_fs.Read(_sf,0,_sf.Length);
			_sm=8;
			byte[] _sg=null;
			bool _si=false;
			while(_sm < _sf.Length){
				if(_sf.Length-_sm < 8){
					break;
				}
				_se=(int)ReadUInt32(_sf,_sm);
				if(_se < 8 || _se > _sf.Length-_sm){
					break;
				}
				string _sk=Encoding.ASCII.GetString(_sf,_sm+4,4);
				_sg=new byte[_se];
				Buffer.BlockCopy(_sf,_sm,_sg,0,_se);
				if(_sk==StringDecoder.LookupString923()){
					_si=this.ParseIndexBlock(_sg);
				}
				_sm += _se;
			}
			if(!_si){
				throw new Exception(StringDecoder.LookupString924());
			}
		}

		private bool ParseIndexBlock(byte[] c){
			if(c==null || c.Length < 24){
				return false;
			}
			int _v=8;
			_v += 4;
			uint _v1=ReadUInt32(c,_v);
			_v += 4;
			if(_v1 >= (uint)_cache_files){
				return false;
			}
			ReadUInt16(c,_v);
			_v += 2;
			ReadUInt16(c,_v);
			_v += 2;
			ReadUInt16(c,_v);
			_v += 2;
			int _v2=(int)ReadUInt16(c,_v);
			_v += 2;

			if(_v2 < 1){
				return false;
			}
			if((long)_v2*19L > (long)(c.Length-_v)){
				return false;
			}
			ulong _v3=0UL;
			ulong _v4=0UL;
			if(indexes[_v1]==null || indexes[_v1].Length < _v2){
				indexes[_v1]=new IndexEntry[_v2];
			}
			for(int _i=0;_i < _v2;_i++){
				_v3=ReadUInt64(c,_v);
				_v +=8;
				_v4=ReadUInt64(c,_v);
				_v +=8;
				_v +=3;
				indexes[_v1][_i]=new IndexEntry();
				indexes[_v1][_i].Offset=(long)_v4;
				indexes[_v1][_i].Key=(long)_v3;
			}
			if((long)_v1 > maxIndex){
				maxIndex=(int)_v1;
			}
			return true;
		}
		/// <summary>
		/// search file inside index
		/// </summary>
		private DataSpan FindSpan(int slot,long key){
			if(indexes[slot]==null){
				return null;
			}
			int entry=-1;
			for(int ii=0;ii < indexes[slot].Length;ii++){
				if(indexes[slot][ii].Key > key){
					break;
				}
				entry=ii;
			}
			if(entry < 0){
				return null;
			}
			long start=indexes[slot][entry].Offset;
			if(start < 10L || start > stream.Length-10L){
				return null;
			}
			int headLength=0;
			byte[] word=new byte[4];
			stream.Position=start;
			stream.Read(word,0,4);
			headLength=(int)ReadUInt32(word,0);
			stream.Read(word,0,4);
			if(Encoding.ASCII.GetString(word).ToLower() != StringDecoder.LookupString925()){
				return null;
			}
			long nextChunk=start+headLength;
			if(headLength < 0 || nextChunk > stream.Length-8L){
				return null;
			}
			stream.Position=nextChunk;
			stream.Read(word,0,4);
			long length=ReadUInt32(word,0);
			stream.Read(word,0,4);
			if(Encoding.ASCII.GetString(word) != StringDecoder.LookupString926()){
				return null;
			}
			length += headLength;
			if(length > int.MaxValue || length > stream.Length-start){
				return null;
			}
			return new DataSpan(){
				Offset=start,
				Length=length,
			};
		}

		public byte[] ReadChunk(int slot,long key){
			if(slot < 0 || slot >= _cache_files){
				return null;
			}
			if(indexes[slot] == null){
				return null;
			}
			if(maxIndex < slot){
				return null;
			}
			if(spans[slot] == null){
				spans[slot]=new Dictionary<long,DataSpan>();
			}
			lock (syncRoot) {
				DataSpan span;
				if(!spans[slot].TryGetValue(key, out span)){
					span = this.FindSpan(slot, key);
					if(span==null){
						return null;
					}
					spans[slot].Add(key, span);
				}
				if(span==null){
					return null;
				}
				stream.Position = span.Offset;
				byte[] data = new byte[span.Length];
				stream.Read(data, 0, (int)span.Length);
				return data;
			}
		}

		/// <summary>
		/// big to little
		/// </summary>
		private static UInt16 ReadUInt16(byte[] c, int i){
			byte[] _v=new byte[2];
			Buffer.BlockCopy(c, i, _v, 0, 2);
			byte _v1 = _v[0];
			_v[0]= _v[1];
			_v[1] = _v1;
			return BitConverter.ToUInt16(_v, 0);
		}
		/// <summary>
		/// big to little
		/// </summary>
		private static uint ReadUInt32(byte[] c, int i){
			return (uint)(c[i] << 24 | c[i+1] << 16 | c[i+2] << 8 | c[i+3]);
		}

		/// <summary>
		/// big to little
		/// </summary>
		private static ulong ReadUInt64(byte[] c, int i){
			return (ulong)ReadUInt32(c, i) << 32 | (ulong)ReadUInt32(c, i + 4);
		}
	}
}
