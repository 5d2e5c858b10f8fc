using Source.Core.WebServices.Data;


namespace SYBEVAN.WebServices.Data
{
}
