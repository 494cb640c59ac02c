/*
 * Declares the WCF contract that ComBridge calls through its channel. SessionMode.Required ties
 * the service's state, such as the login and company, to one channel's session, which is why a
 * replaced channel needs both again.
 */
using System;
using System.ServiceModel;

namespace KactusComBridge.ServiceReference
{
    /// <summary>
    /// Marked as generated; each Action and ReplyAction must match the service's values exactly,
    /// since messages are dispatched by them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmFaConWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmFaConWCF
    {
        #region Wrapped

        /// <summary>
        /// ServiceKnownType on object[] lets the serializer send and accept arrays inside the
        /// object-typed Delta, OwnerData and results.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmFaConWCF/AS_ApplyUpdatesResponse")] 
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        /// <summary>
        /// Params is typed ref object[] here while ComBridge receives an object, which is why
        /// AS_GetRecords wraps scalars before calling.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmFaConWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        /// <summary>
        /// Data must already be an array, so ComBridge converts DBNull to a one-element array
        /// before this call.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmFaConWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmFaConWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmFaConWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmFaConWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        /// <summary>
        /// Unlike AS_GetRecords, Params stays a ref object here, so AS_Execute passes the COM value
        /// through unchanged.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AS_Execute", ReplyAction = "http://kactus/IKNmFaConWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        #endregion Wrapped

        /// <summary>
        /// The methods from here on take typed object[] arrays, which ComBridge casts from the COM
        /// variants it receives.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmFaConWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/Generic", ReplyAction = "http://kactus/IKNmFaConWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        /// <summary>
        /// Returns a DateTime, which ComBridge passes straight back to COM.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmFaConWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Not one-way, so the call waits for the reply and a service fault reaches ComBridge as a
        /// FaultException.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmFaConWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmFaConWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmFaConWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmFaConWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        /// <summary>
        /// ComBridge saves this input only after the call returns, so it can be sent again on a new
        /// session.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmFaConWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Returns an int, with an object[] and a string through out parameters, all handed back to
        /// the COM caller by EjecutarSQL.
        /// </summary>
        [OperationContract(Action = "http://kactus/IKNmFaConWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmFaConWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

    }
}
