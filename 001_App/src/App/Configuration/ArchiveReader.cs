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
		/// <param name="c">要使用的文件</param>
		public ArchiveReader(string c){
			System.IO.FileInfo _v=new System.IO.FileInfo(c);
			if(!_v.Exists){
				throw new Exception(StringDecoder.LookupString922());
			}
			long _v1=_v.Length;
			long _v2=_v.LastWriteTime.ToFileTime();
			this.Fingerprint=ResourceCache.HashStamp(_v1,_v2);
			this.stream=new FileStream(c,FileMode.Open,FileAccess.Read);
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
		private void Dispose(bool c){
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
		private DataSpan FindSpan(int c,long i){
			if(indexes[c]==null){
				return null;
			}
			int _cp=-1;
			for(int ii=0;ii < indexes[c].Length;ii++){
				if(indexes[c][ii].Key > i){
					break;
				}
				_cp=ii;
			}
			if(_cp < 0){
				return null;
			}
			long _ps=indexes[c][_cp].Offset;
			if(_ps < 10L || _ps > stream.Length-10L){
				return null;
			}
			FileStream _cpp=stream;
			int _cpo=0;
			byte[] _cpi=new byte[4];
			_cpp.Position=_ps;
			_cpp.Read(_cpi,0,4);
			_cpo=(int)ReadUInt32(_cpi,0);
			_cpp.Read(_cpi,0,4);
			if(Encoding.ASCII.GetString(_cpi).ToLower() != StringDecoder.LookupString925()){
				return null;
			}
			long _cph=_ps+_cpo;
			if(_cpo < 0 || _cph > stream.Length-8L){
				return null;
			}
			_cpp.Position=_cph;
			_cpp.Read(_cpi,0,4);
			long _cpk=ReadUInt32(_cpi,0);
			_cpp.Read(_cpi,0,4);
			if(Encoding.ASCII.GetString(_cpi) != StringDecoder.LookupString926()){
				return null;
			}
			_cpk += _cpo;
			if(_cpk > int.MaxValue || _cpk > stream.Length-_ps){
				return null;
			}
			return new DataSpan(){
				Offset=_ps,
				Length=_cpk,
			};
		}

		public byte[] ReadChunk(int c,long i){
			if(c < 0 || c >= _cache_files){
				return null;
			}
			if(indexes[c] == null){
				return null;
			}
			if(maxIndex < c){
				return null;
			}
			if(spans[c] == null){
				spans[c]=new Dictionary<long,DataSpan>();
			}
			lock (syncRoot) {
				DataSpan _ce;
				if(!spans[c].TryGetValue(i, out _ce)){
					_ce = this.FindSpan(c, i);
					if(_ce==null){
						return null;
					}
					spans[c].Add(i, _ce);
				}
				if(_ce==null){
					return null;
				}
				stream.Position = _ce.Offset;
				byte[] _sa = new byte[_ce.Length];
				stream.Read(_sa, 0, (int)_ce.Length);
				return _sa;
			}
		}

		/// <summary>
		/// big to little
		/// </summary>
		private static UInt16 ReadUInt16(byte[] c, int i){
			byte[] _v=new byte[2];
			Buffer.BlockCopy(c, (int)i, _v, 0, 2);
			byte _v1 = _v[0];
			_v[0]= _v[1];
			_v[1] = _v1;
			return BitConverter.ToUInt16(_v, 0);
		}
		/// <summary>
		/// big to little
		/// </summary>
		private static uint ReadUInt32(byte[] c, int i){
			return (uint)(c[(int)i] << 24 | c[(int)i+1] << 16 | c[(int)i+2] << 8 | c[(int)i+3]);
		}

		/// <summary>
		/// big to little
		/// </summary>
		private static ulong ReadUInt64(byte[] c, int i){
			return (ulong)((ulong)ReadUInt32(c, (int)i) << 32 | (ulong)ReadUInt32(c, (int)i + 4));
		}
	}
}
