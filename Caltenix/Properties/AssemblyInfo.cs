using System.Runtime.CompilerServices;

// TcpSocket is internal (SendMail uses it); its tests reach it through this.
[assembly: InternalsVisibleTo("Caltenix.Tests")]
