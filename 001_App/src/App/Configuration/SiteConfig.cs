using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Native;
using App.Resources;

namespace App.Configuration{
	internal sealed class SiteConfig{

		public class Route{
			public RouteKind Kind=RouteKind.None;
			public int Port=0;
			public List<string> Patterns=new List<string>();
			public string Host=StringDecoder.GetString3();
			public string Path=StringDecoder.GetString3();
			public Route(){}
		}
		public enum RouteKind{
			None=0,
			Local=1,
			Remote=2
		}

		/// <summary>
		/// config file name
		/// </summary>
		private string fileName=StringDecoder.LookupString868();

		private string basePath=StringDecoder.GetString16();

		private string rootDirectory=StringDecoder.GetString3();

		private bool enabled=false;

		private bool recursive=true;

		private long address=0L;

		private int port=80;

		private ArrayList includes=new ArrayList();

		private ArrayList extraHeaders=new ArrayList();

		private ArrayList ignores=new ArrayList();

		private List<string> roots=new List<string>();

		private bool allowCompression=true;

		private ArrayList tags;

		private string label=StringDecoder.GetString3();

		private string banner=StringDecoder.GetString3();

		private bool allowPartial=true;

		private string[] hosts;

		private List<string> excludes=new List<string>();

		private List<Route> routes=new List<Route>();

		private bool strict=false;

		private ArrayList rawEntries=new ArrayList();

		private IList<string> aliases=new List<string>();

		private List<string> notices=new List<string>();

		private int[] ports;

		private string certificateFile=StringDecoder.GetString3();

		private string privateKeyFile=StringDecoder.GetString3();

		private string protocols=StringDecoder.GetString3();

		private string cipherList=StringDecoder.GetString3();

		private int envPort;

		/// <summary>
		/// setting parser
		/// </summary>
		/// <param name="sc"></param>
		public SiteConfig(string sc){
			if(string.IsNullOrEmpty(sc) || sc.Trim()==StringDecoder.GetString3()){
				throw new Exception(StringDecoder.LookupString869());
			}
			sc=System.IO.Path.GetFullPath(sc);
			if(!System.IO.File.Exists(sc)){
				throw new Exception(StringDecoder.GetString1()+sc+StringDecoder.GetString2());
			}
			#region get file name
			int _id=sc.LastIndexOf(StringDecoder.GetString16());
			if(_id<0){
				fileName=sc;
			}else if(_id<sc.Length-1){
				fileName=sc.Substring(_id+1);
			}
			#endregion

			string _ev=Environment.GetEnvironmentVariable(StringDecoder.LookupString870()+fileName);
			if(!string.IsNullOrEmpty(_ev) && !int.TryParse(_ev,out envPort)){
				envPort=0;
			}

			#region load setting file
			Dictionary<string,List<string>> al=ConfigParser.ParseFile(sc);
			foreach(string key in al.Keys){
				foreach(string val in al[key]){
					this.ApplySetting(key,val);
				}
			}
			#endregion
		}

		private void ApplySetting(string _k,string _v){
			if(string.IsNullOrEmpty(_k) || string.IsNullOrEmpty(_v)){
				return;
			}
			string _v2=_v;
			string _k3=_k.ToLower();
			if(_k3==StringDecoder.GetString371()){
				string _base=StringDecoder.GetString3();
				string _root=StringDecoder.GetString3();
				if(PathResolver.TryResolvePath(_v2,ref _base,ref _root)){
					basePath=_base;
					rootDirectory=_root;
				}
			}else if(_k3==StringDecoder.CachedText387()){
				if(!int.TryParse(_v2,out port)){
					port=80;
				}
				if(port<1){
					port=80;
				}
				if(port>65534){
					port=80;
				}
			}else if(_k3==StringDecoder.LookupString872() || _k3==StringDecoder.LookupString873()){
				if(_v2==StringDecoder.GetString347() || _v2==StringDecoder.LookupString909() || _v2==StringDecoder.LookupString910()){
					return;
				}
				if(_v2==StringDecoder.LookupString911() || _v2==StringDecoder.LookupString912()){
					_v2=StringDecoder.GetString341();
				}
				address=(PlatformNative.IsIpAddress(_v2)?PlatformNative.ParseIPv4ToLong(_v2):0L);
			}else if(_k3==StringDecoder.LookupString874()){
				extraHeaders.Add(_v2);
			}else if(_k3==StringDecoder.LookupString875()){
				aliases.Add(_v2);
			}else if(_k3==StringDecoder.LookupString876()){
				recursive=((_v2.ToLower()==StringDecoder.GetString378() || _v2.ToLower()==StringDecoder.GetString379() || _v2.ToLower()==StringDecoder.GetString377())?true:false);
			}else if(_k3==StringDecoder.GetString380()){
				enabled=((_v2.ToLower()==StringDecoder.GetString378() || _v2.ToLower()==StringDecoder.GetString379() || _v2.ToLower()==StringDecoder.GetString377())?true:false);
			}else if(_k3==StringDecoder.LookupString877() || _k3==StringDecoder.LookupString878()){
				string[] _s1=_v2.Split(new char[]{',',';'},StringSplitOptions.RemoveEmptyEntries);
				if(_s1.Length<1){
					return;
				}
				foreach(var _s in _s1){
					ignores.Add(_s.Trim());
				}
			}else if(_k3==StringDecoder.LookupString879() || _k3==StringDecoder.LookupString880()){
				string[] _s1=_v2.Split(new char[]{',',';'},StringSplitOptions.RemoveEmptyEntries);
				if(_s1.Length<1){
					return;
				}
				foreach(var _s in _s1){
					roots.Add(_s.Trim());
				}
			}else if(_k3==StringDecoder.LookupString881() || _k3==StringDecoder.LookupString882()){
				includes=SplitList(_v2);
			}else if(_k3==StringDecoder.LookupString883() || _k3==StringDecoder.LookupString884()){
				if(string.IsNullOrEmpty(_v2) || _v2.Trim()==StringDecoder.GetString3()){
					return;
				}
				label=_v2;
			}else if(_k3==StringDecoder.LookupString885() || _k3==StringDecoder.LookupString886()){
				if(string.IsNullOrEmpty(_v2) || _v2.Trim()==StringDecoder.GetString3()){
					return;
				}
				var _ml=new ArrayList();
				_v2=_v2.ToLower();
				var _mt=_v2.Split(new char[]{',',';'});
				for(int i=0;i<_mt.Length;i++){
					_mt[i]=_mt[i].Trim();
					if(_mt[i].StartsWith(StringDecoder.GetString350())){
						_mt[i]=_mt[i].Substring(1);
					}
					if(_mt[i].Trim()==StringDecoder.GetString3()){
						continue;
					}
					if(!PlatformNative.PageExtensions.Contains(_mt[i])){
						_ml.Add(_mt[i]);
					}
				}
				if(_ml.Count<1){
					return;
				}
				if(tags==null){
					tags=_ml;
					return;
				}else{
					foreach(var _s in _ml){
						if(!tags.Contains(_s)){
							tags.Add(_s);
						}
					}
				}
			}else if(_k3==StringDecoder.LookupString887() || _k3==StringDecoder.LookupString888()){
				if(string.IsNullOrEmpty(_v2) || _v2.Trim()==StringDecoder.GetString3()){
					return;
				}
				if(_v2.ToLower()==StringDecoder.GetString378() || _v2.ToLower()==StringDecoder.GetString377()){
					allowPartial=true;
					return;
				}else{
					allowPartial=false;
					return;
				}
			}else if(_k3==StringDecoder.LookupString889() || _k3==StringDecoder.LookupString890()){
				string[] _sn=ParseHostList(_v2);
				if(_sn!=null){
					hosts=_sn;
				}
			}else if(_k3==StringDecoder.LookupString891() || _k3==StringDecoder.LookupString892()){
				excludes.Add(_v2);
			}else if(_k3==StringDecoder.GetString381()){
				if(_v2.ToLower()==StringDecoder.GetString378() || _v2.ToLower()==StringDecoder.GetString377() || _v2.ToLower()==StringDecoder.GetString379()){
					allowCompression=true;
				}
			}else if(_k3==StringDecoder.GetString376()){
				if(_v2.ToLower()==StringDecoder.GetString378() || _v2.ToLower()==StringDecoder.GetString377() || _v2.ToLower()==StringDecoder.GetString379()){
					strict=true;
				}
			}else if(_k3==StringDecoder.LookupString893()){
				this.certificateFile=_v2;
			}else if(_k3==StringDecoder.LookupString894()){
				this.privateKeyFile=_v2;
			}else if(_k3==StringDecoder.LookupString895()){
				this.protocols=_v2;
			}else if(_k3==StringDecoder.LookupString896()){
				this.cipherList=_v2;
			}else if(_k3==StringDecoder.LookupString897()){
				this.ParseCertificateSettings(_v2);
			}else if(_k3==StringDecoder.LookupString898()){
				this.AddRawEntries(_v2);
			}else if(_k3==StringDecoder.LookupString899() || _k3==StringDecoder.LookupString900()){
				this.AddRoute(_v2);
			}else if(_k3==StringDecoder.LookupString901() || _k3==StringDecoder.LookupString902()){
				banner=_v2;
			}else if(_k3==StringDecoder.LookupString903()){
				this.AddHeaderLine(_v2);
			}else if(_k3==StringDecoder.LookupString904() || _k3==StringDecoder.LookupString905() || _k3==StringDecoder.LookupString906() || _k3==StringDecoder.LookupString907()){
				string[] _ap=_v2.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
				List<int> _fm=new List<int>();
				int _qq=0;
				foreach(var _am in _ap){
					if(int.TryParse(_am,out _qq)){
						_fm.Add(_qq);
					}
				}
				if(_fm.Count>0){
					if(ports==null || ports.Length<1){
						ports=_fm.ToArray();
					}else{
						ports=ports.Concat(_fm.ToArray()).ToArray();
					}
				}
			}else if(_k3==StringDecoder.LookupString908()){
				_v2=_v2.Trim(new char[]{'{','}','"','\''});
				string[] _e_ab=_v2.Split(new char[]{';'});
				foreach(var _s in _e_ab){
					int _ei=_s.IndexOf('=');
					if(_ei<1){
						continue;
					}else{
						string _sk=_s.Substring(0,_ei).Trim().ToLower();
						string _sv=_s.Substring(_ei+1);
						if(_sk==StringDecoder.CachedText387() || _sk==StringDecoder.CachedText388()){
							var _mm=new List<int>();
							foreach(var _m in _sv.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries)){
								int _n=0;
								if(int.TryParse(_m,out _n)){
									if(_n>=0){
										if(_n==0){
											_n=envPort;
											if(_n==0){
												continue;
											}
										}
										_mm.Add(_n);
									}
								}
							}
							if(_mm.Count>0){
								if(ports==null || ports.Length<1){
									ports=_mm.ToArray();
								}else{
									ports=ports.Concat(_mm.ToArray()).ToArray();
								}
							}
						}else{
							continue;
						}
					}
				}
			}
		}

		private void ParseCertificateSettings(string _ok){
			_ok=_ok.TrimStart(new char[]{'{'});
			_ok=_ok.TrimEnd(new char[]{'}'});
			var _vv=_ok.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries);
			if(_vv==null || _vv.Length<2){
				return;
			}
			foreach(string _ss in _vv){
				int _sm=_ss.IndexOf('=');
				if(_sm==-1){
					continue;
				}
				string _sf=_ss.Substring(0,_sm);
				string _se=_ss.Substring(_sm+1);
				if(string.IsNullOrEmpty(_sf) || string.IsNullOrEmpty(_se)){
					continue;
				}
				string _sl=_sf.ToLower();
				if(_sl==StringDecoder.LookupString913() || _sl==StringDecoder.LookupString914()){
					certificateFile=_se;
				}else if(_sl==StringDecoder.LookupString915() || _sl==StringDecoder.LookupString916()){
					privateKeyFile=_se;
				}else if(_sl==StringDecoder.LookupString917()){
					protocols=_se;
				}
			}
		}

		private void AddHeaderLine(string _ok){
			if(string.IsNullOrEmpty(_ok)){
				return;
			}
			_ok=_ok.Trim(new char[]{'\n','\r'});
			if(string.IsNullOrEmpty(_ok)){
				return;
			}
			var _w=_ok.IndexOf(':');
			if(_w<1 || _ok[_ok.Length-1]==':'){
				return;
			}
			var _va=_ok.Substring(0,_w).Trim();
			var _vk=_ok.Substring(_w+1).Trim();
			if(string.IsNullOrEmpty(_va) || string.IsNullOrEmpty(_vk)){
				return;
			}
			if(string.Equals(_va,StringDecoder.LookupString918(),StringComparison.OrdinalIgnoreCase)){
				return;
			}
			_ok=string.Format(StringDecoder.LookupString919(),_va,_vk);
			this.notices.Add(_ok);
		}

		private void AddRoute(string _ok){
			if(string.IsNullOrEmpty(_ok)){
				return;
			}
			if(_ok.IndexOf('|')<2){
				return;
			}
			string[] _fs=_ok.Split(new char[]{'|'});
			string[] _j=_fs[0].Split(new char[]{','});
			if(_fs[1].IndexOf(':')<3){
				return;
			}
			string _e=StringDecoder.GetString3();
			string _eg=StringDecoder.GetString3();
			int _eh=9000;
			RouteKind _ei=RouteKind.None;
			string _ek=StringDecoder.GetString3();
			int _em=_fs[1].IndexOf(':');
			_ek=_fs[1].Substring(0,_em);
			if(string.Equals(_ek,StringDecoder.LookupString920(),StringComparison.OrdinalIgnoreCase)){
				_ei=RouteKind.Local;
			}else{
				if(string.Equals(_ek,StringDecoder.LookupString921(),StringComparison.OrdinalIgnoreCase)){
					_ei=RouteKind.Remote;
				}
			}
			if(_ei==RouteKind.None){
				return;
			}
			if(_ei==RouteKind.Local){
				_e=_fs[1].Substring(_em+1).Trim();
				if(string.IsNullOrEmpty(_e)){
					return;
				}
			}else{
				string[] _ep=_fs[1].Split(new char[]{':'});
				_eg=_ep[1].Trim();
				if(string.IsNullOrEmpty(_eg)){
					return;
				}
				if(_ep.Length>2){
					if(!int.TryParse(_ep[2],out _eh)){
						_eh=9000;
					}
				}
			}
			Route _er=new Route();
			_er.Kind=_ei;
			_er.Host=_eg;
			_er.Port=_eh;
			_er.Path=_e;
			foreach(string _s in _j){
				_er.Patterns.Add(_s.ToLower());
			}
			this.routes.Add(_er);
		}

		private void AddRawEntries(string _qh){
			if(string.IsNullOrEmpty(_qh)){
				return;
			}
			string[] _h=_qh.Split(new char[]{','});
			string _bp=this.BasePath;
			foreach(var _n in _h){
				string _se=_n;
				_se=_se.Trim();
				if(string.IsNullOrEmpty(_se)){
					continue;
				}
				if(_se[0]=='/'){
					if(_se.Length<=_bp.Length){
						continue;
					}
					_se=_se.Substring(_bp.Length).Trim();
					if(string.IsNullOrEmpty(_se)){
						continue;
					}
				}else if(_se[0]=='~'){
					if(_se.Length<3){
						continue;
					}
					_se=_se.Substring(2).Trim();
					if(string.IsNullOrEmpty(_se)){
						continue;
					}
				}
				rawEntries.Add(_se);
			}
		}

		private ArrayList SplitList(string _ov){
			if(string.IsNullOrEmpty(_ov) || _ov.Trim()==StringDecoder.GetString3()){
				return null;
			}
			var _df=new ArrayList();
			var _ef=_ov.Split(new char[]{',',';'});
			for(int i=0;i<_ef.Length;i++){
				if(_ef[i]==StringDecoder.GetString3()){
					continue;
				}
				_ef[i]=_ef[i].Trim();
				if(_ef[i]==StringDecoder.GetString3()){
					continue;
				}
				_df.Add(_ef[i]);
			}
			if(_df.Count>0){
				return _df;
			}
			return null;
		}

		private string[] ParseHostList(string _cb){
			string[] _ea=null;
			if(_cb != StringDecoder.GetString3()){
				_ea=_cb.Split(new char[]{',',';'});
				for(int i=0;i<_ea.Length;i++){
					_ea[i]=_ea[i].Trim();
				}
			}else{
				_ea=new string[1];
				_ea[0]=StringDecoder.GetString347();
			}
			return _ea;
		}

		/// <summary>
		/// config file name
		/// </summary>
		public string FileName{
			get{
				return fileName.Trim();
			}
		}

		public string[] Tags{
			get{
				if(tags==null){
					return null;
				}
				if(tags.Count<1){
					return null;
				}
				string[] _dp=new string[tags.Count];
				tags.CopyTo(_dp);
				return _dp;
			}
		}

		public List<string> Notices{
			get{
				return notices;
			}
		}

		public bool Enabled{
			get{
				return enabled;
			}
		}

		public string CertificateFile{
			get{
				return certificateFile;
			}
		}

		public string PrivateKeyFile{
			get{
				return privateKeyFile;
			}	
		}

		public string Protocols{
			get{
				return protocols;
			}	
		}

		public string CipherList{
			get{
				return cipherList;
			}	
		}

		public bool Recursive{
			get{
				return recursive;
			}
		}

		public int Port{
			get{
				return port;
			}
		}

		public long Address{
			get{
				return address;
			}
		}

		public string[] Includes{
			get{
				if(includes==null){
					return null;
				}
				if(includes.Count<1){
					return null;
				}
				string[] _lg=new string[includes.Count];
				includes.CopyTo(_lg);
				return _lg;
			}
		}

		public List<Route> Routes{
			get{
				return this.routes;
			}
		}

		public string BasePath{
			get{
				if(basePath==StringDecoder.GetString3()){
					basePath=StringDecoder.GetString16();
				}
				basePath=basePath.Trim();
				if('/' != basePath[0]){
					basePath=StringDecoder.GetString16()+basePath;
				}
				if(!basePath.EndsWith(StringDecoder.GetString16())){
					basePath=basePath+StringDecoder.GetString16();
				}
				return basePath;
			}
		}

		public IList<string> Aliases{
			get{
				return this.aliases;
			}
		}

		public string Banner{
			get{
				return this.banner;
			}
		}

		public string Label{
			get{
				return label;
			}	
		}

		public string RootDirectory{
			get{
				if(rootDirectory != StringDecoder.GetString3()){
					rootDirectory = rootDirectory.Trim();
				}
				if(string.IsNullOrEmpty(rootDirectory)){
					rootDirectory = PlatformNative.GetExecutableDirectory();
				}
				rootDirectory = System.IO.Path.GetFullPath(rootDirectory);
				if(!System.IO.Directory.Exists(rootDirectory)){
					rootDirectory = PlatformNative.GetExecutableDirectory();
				}
				var _d = System.IO.Path.DirectorySeparatorChar;
				if(rootDirectory[rootDirectory.Length-1] != _d){
					rootDirectory += _d.ToString();
				}
				return rootDirectory;
			}
		}

		public string[] ExtraHeaders{
			get{
				if(extraHeaders == null){
					return null;
				}
				if(extraHeaders.Count <= 0){
					return null;
				}
				var _qww = new string[extraHeaders.Count];
				extraHeaders.CopyTo(_qww);
				return _qww;
			}
		}

		public string[] Ignores{
			get{
				if(ignores == null){
					return null;
				}
				if(ignores.Count <= 0){
					return null;
				}
				var _se = new string[ignores.Count];
				ignores.CopyTo(_se);
				return _se;
			}
		}

		public string[] Roots{
			get{
				if(roots == null || roots.Count < 1){
					return new string[]{StringDecoder.GetString347()};
				}
				return roots.ToArray();
			}
		}

		public bool AllowPartial{
			get{
				return this.allowPartial;
			}
		}

		public string[] Hosts{
			get{
				if(hosts == null){
					return new string[]{StringDecoder.GetString347()};
				}
				return hosts;
			}
		}

		public string[] Excludes{
			get{
				if(excludes.Count < 1){
					return null;
				}
				return excludes.ToArray();
			}
		}

		public bool AllowCompression{
			get{
				return this.allowCompression;
			}
		}

		public bool Strict{
			get{
				return this.strict;
			}
		}

		public ArrayList RawEntries{
			get{
				if(rawEntries.Count<1){
					return null;
				}
				return this.rawEntries;
			}
		}

		public int[] Ports{
			get{
				return this.ports;
			}
		}
	}
}
