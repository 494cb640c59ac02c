/*
 * Declares the COM interface for the session and business calls of ComBridge; the AS_ methods are
 * not part of it.
 */
using System;
using System.Runtime.InteropServices;

namespace KactusComBridge
{
    /// <summary>
    /// The Guid and member order define the interface COM clients bind to, so neither can change
    /// without breaking them.
    /// </summary>
    [ComVisible(true)]
    [Guid("1D65CF83-2ED3-41E1-8486-3402EBA68693")]
    public interface IComBridge
    {
        void Set_Appserver(string valueA, string valueB);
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
