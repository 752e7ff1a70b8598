/*
 * Declares the callback signature that receives an Auth value and returns nothing.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;



namespace SelnoVan
{
    public delegate void AuthCallback(Auth a);



}
