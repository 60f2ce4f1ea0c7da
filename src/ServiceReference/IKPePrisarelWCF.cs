/*
 * Declares the WCF service contract that KPePrisarel's channel implements, with one request-reply
 * operation for each call it relays and the Action names the service must match.
 * SessionMode.Required needs a session-capable binding, so each channel created in Set_Appserver
 * carries its own session. ServiceKnownType(object[]) lets parameters typed object carry object
 * arrays through the serializer.
 */
namespace KPePrisarelBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// ConfigurationName is the name under which client configuration refers to this contract.
    /// Regenerating the reference rewrites this file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKPePrisarelWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKPePrisarelWCF {
        
        /// <summary>
        /// Out and ref parameters return in the reply message, which is how ErrorCount and the
        /// updated OwnerData reach the caller.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKPePrisarelWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here while the COM side takes a plain object, which is why
        /// AS_GetRecords wraps single values in a one-element array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_GetRecords", ReplyAction="http://kactus/IKPePrisarelWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[] in the contract, so KPePrisarel converts DBNull to {""} before sending.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_DataRequest", ReplyAction="http://kactus/IKPePrisarelWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKPePrisarelWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_GetParams", ReplyAction="http://kactus/IKPePrisarelWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_RowRequest", ReplyAction="http://kactus/IKPePrisarelWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// Both Params and OwnerData are ref, so values the service changes come back in the reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AS_Execute", ReplyAction="http://kactus/IKPePrisarelWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The integer result is the login status that InicializaServer compares with 1. pDataOUT
        /// and pStError return in the reply.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/ProgramLogin", ReplyAction="http://kactus/IKPePrisarelWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// Takes and returns object arrays; KPePrisarel sends DBNull input as {""}.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/Generic", ReplyAction="http://kactus/IKPePrisarelWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns the server's DateTime. It has no object-typed parameters, so no known type is
        /// declared.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKPePrisarelWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/ActualizarSalidas", ReplyAction="http://kactus/IKPePrisarelWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// A void operation with an out array: the result reaches the client only through pDataOUT.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKPePrisarelWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/GenerarRMT", ReplyAction="http://kactus/IKPePrisarelWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/AsignaEmpresa", ReplyAction="http://kactus/IKPePrisarelWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Returns an integer code together with an out array and the error text.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKPePrisarelWCF/EjecutarSQL", ReplyAction="http://kactus/IKPePrisarelWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
