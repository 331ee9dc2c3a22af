/*
 * Callback shapes FileData2 raises for status text changes and file type changes.
 */
using Org.Melrotor.MisaTo.API_verificacion.Common;

namespace Org.Melrotor.MisaTo.API_verificacion
{
    public delegate void DelegateStatus(FileData2 f, FileData2.status st, string msg, string ext);

    public delegate void DelegateType(FileData2 f, FileData2.fileTypeEnum type);
}
