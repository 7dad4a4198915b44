/*
 * Declares the COM-visible interface, with a fixed Guid, for the bridge's login, generic call and
 * business operations. KSoHicli implements each member by relaying it over WCF and turning
 * failures into COMException.
 */
using System;
using System.Runtime.InteropServices;

namespace KSoHicliBD
{
    [ComVisible(true)]
    [Guid("A2DB9BA4-68C1-4574-9E4A-1334F8842445")]
    public interface IKSoHicli
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
