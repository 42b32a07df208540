// Stand-ins for the outside libraries' types that Module1 names: the C++ library (std), TinyXML (TD),
// Crypto++, FDO, MFC and Win32. Module1 only handles them through pointers at byte offsets, so each
// is an empty struct.

internal struct CCriticalSection { }
/// <summary>
/// Empty here, while MFC's CSingleLock holds its sync object, a handle and an acquired flag, which
/// Unlock in Module1 reaches by byte offset.
/// </summary>
internal struct CSingleLock { }
/// <summary>
/// Empty here, while Win32's CRITICAL_SECTION holds debug info, lock and recursion counts, the
/// owner thread, a semaphore and a spin count. The initializer in Module1 only checks the pointer
/// for null.
/// </summary>
internal struct _RTL_CRITICAL_SECTION { }
internal struct FdoIConnection { }
internal struct FdoClassDefinition { }
internal struct FdoCurveStringCollection { }
internal struct FdoLineStringCollection { }
internal struct FdoPointCollection { }
internal struct FdoCurvePolygonCollection { }
internal struct FdoPolygonCollection { }
internal struct FdoRingCollection { }
internal struct FdoLinearRingCollection { }
internal struct FdoCurveSegmentCollection { }
internal struct FdoDirectPositionCollection { }
internal struct lt { }
internal struct mh { }
internal struct mi { }
internal struct mj { }
internal struct mk { }
internal struct ml { }
internal struct mm { }
internal struct mn { }
internal struct mo { }

namespace std
{
    internal struct _Container_base0 { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct _Scalar_ptr_iterator_tag { }
    internal struct bn { }
    internal struct bo { }
    internal struct bt { }
    internal struct bu { }
    internal struct ca { }
    internal struct cd { }
    internal struct ce { }
    internal struct cf { }
    internal struct cg { }
    internal struct cj { }
    internal struct ck { }
    internal struct cl { }
    internal struct cm { }
    internal struct cn { }
    internal struct co { }
    internal struct cp { }
    internal struct ez { }
    internal struct fa { }
    internal struct fb { }
    internal struct fc { }
    internal struct ff { }
    internal struct fh { }
    internal struct fi { }
    internal struct fj { }
    internal struct fk { }
    internal struct fl { }
    internal struct fn { }
    internal struct gj { }
    internal struct gk { }
    internal struct hd { }
    internal struct hh { }
    internal struct hi { }
    internal struct hw { }
    internal struct ia { }
    internal struct ic { }
    internal struct ie { }
    internal struct lf { }
    internal struct lh { }
    internal struct li { }
    internal struct lw { }
    internal struct lz { }
    internal struct mb { }
    internal struct mc { }
    internal struct me { }
    internal struct ok { }
    internal struct os { }
    internal struct ot { }
    internal struct ow { }
    internal struct ox { }
    internal struct oy { }
    internal struct oz { }
    internal struct pa { }
    internal struct pd { }
    internal struct pe { }
    internal struct pf { }
    internal struct pg { }
    internal struct ph { }
    internal struct pj { }
    internal struct pk { }
    internal struct pl { }
    internal struct pn { }
    internal struct po { }
    internal struct ps { }
    internal struct pt { }
    internal struct pu { }
    internal struct px { }
    internal struct qf { }
    internal struct ql { }
    internal struct qn { }
    internal struct qw { }
    internal struct qy { }
    internal struct qz { }
    internal struct rc { }
    internal struct re { }
    internal struct rf { }
    internal struct rg { }
    internal struct rh { }
    internal struct ri { }
    internal struct rj { }
    internal struct rn { }
    internal struct rp { }
    internal struct sj { }
}

namespace TD
{
    internal struct TiXmlNode { }
    internal struct TiXmlElement { }
    internal struct TiXmlDocument { }
}

namespace CryptoPP_oblazo
{
    internal struct AlgorithmParametersBase { }
    internal struct RawDES { }
    internal struct SHA1 { }
    internal struct SimpleKeyingInterface { }
    internal struct hj { }
    internal struct hk { }
    internal struct hp { }
    internal struct hq { }
    internal struct ht { }
    internal struct hu { }
    internal struct ih { }
    internal struct ik { }
    internal struct il { }
    internal struct im { }

    namespace DES_EDE2
    {
        internal struct Base { }
    }
}
