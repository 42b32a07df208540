// The product's own types that Module1 names. Module1 reads every object as raw memory at byte
// offsets through 32-bit pointers, so each type is an empty struct used only through pointers.

internal struct Text { }
/// <summary>
/// These structs have no fields and a size of one byte, so pointer arithmetic on them steps one
/// byte at a time. Every field must be reached by an explicit byte offset.
/// </summary>
internal struct String_Base { }
internal struct Colour { }
internal struct Date_Time { }
internal struct Time { }
internal struct Uid { }
internal struct Attributes { }
internal struct Element { }
internal struct Element_Base { }
internal struct Point_3d { }
internal struct Point_6d { }
internal struct Line_3d { }
internal struct Arc_3d { }
internal struct Base_Mapping { }
internal struct Attribute_Mapping { }
internal struct Property_Mapping { }
internal struct Vertex_Attribute_Mapping { }
internal struct Segment_Attribute_Mapping { }
internal struct Provider_Details { }
internal struct Property_Set { }
internal struct Connection { }
internal struct FDO_Connection { }
internal struct WFS_Connection { }
internal struct WMS_Connection { }
internal struct WFS_Transaction { }
internal struct WFS_Transaction_Handler { }
internal struct Schemas { }
internal struct Function { }
internal struct Argument { }
internal struct Queued_Request { }
internal struct Request_Queue { }
internal struct FDOServer { }
internal struct Project { }
internal struct Callback_Base { }
internal struct Stream_oblazo { }
internal struct Message_Log_Messages { }
internal struct Error_Log_Messages { }
internal struct Wide_Buffer { }
internal struct fu { }
internal struct Element_Callback { }
internal struct lu { }
internal struct lv { }
internal struct oo { }
internal struct qd { }

/// <summary>
/// Members are numbered from 0 in declaration order. Reordering or inserting any of these enums
/// changes the numbers that stored or compared values depend on.
/// </summary>
internal enum Attribute_Mapping_Status { Not_Supported }
/// <summary>
/// Attribute is 0, Property 1, Vertex 2 and Segment 3.
/// </summary>
internal enum Attribute_Mapping_Type { Attribute, Property, Vertex, Segment }
internal enum Connection_State { Connected }

namespace Requests
{
    internal struct Request { }
    internal struct Commit_Request { }
    internal struct Aggregates_Request { }
    internal struct Capabilities_Request { }
    internal struct Create_Feature_Request { }
    internal struct Create_Schema_Request { }
    internal struct Delete_Feature_Request { }
    internal struct Delete_From_Feature_Request { }
    internal struct Delete_Schema_Request { }
    internal struct Feature_Request { }
    internal struct Insert_Into_Feature_Request { }
    internal struct Property_Request { }
    internal struct Auto_Delete_Model { }
    internal struct Feature_Item { }
    internal struct Data_Property { }
    internal struct Geometry_Data { }
    internal struct String_Attribute { }
    internal struct Property_Read_Helper { }

    /// <summary>
    /// The numbering follows this order, so Aggregates is 0 and SelectFeature is 9. New types
    /// belong at the end.
    /// </summary>
    internal enum Request_Type { Aggregates, Capabilities, CreateFeature, CreateSchema, DeleteFeature, DeleteFromFeature, DeleteSchema, DescribeFeatureType, InsertIntoFeature, SelectFeature }

    namespace WFS
    {
        internal struct WFS_Feature_Request { }
    }
}

namespace Responses
{
    internal struct Response { }
    internal struct Conn_Property { }
    internal struct Inserted_Attribute { }
    internal struct Inserted_String_Details { }
}

namespace Pipes
{
    internal struct Connected_Pipe { }
}
