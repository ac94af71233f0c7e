<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_0_30" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="0.3". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">0.3</xsl:attribute>
      <xsl:apply-templates select="//*[@Guid and PartInstanceList and ../../BaseNode/@Guid]" mode="storeJoint"/>
      <xsl:apply-templates select="//*[@Guid and PartList]" mode="storePart"/>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="*" mode="storeJoint">
    <xsl:apply-templates select="ext:StoreJointNodeToJointNodeParentMap(.)" mode="stored"/>
  </xsl:template>

  <xsl:template match="*" mode="storePart">
    <xsl:apply-templates select="ext:StorePartInstanceToInventoryPartMap(.)" mode="stored"/>
  </xsl:template>

  <!-- Store calls only record; nothing of what they return is written. -->
  <xsl:template match="node()" mode="stored"/>

  <!-- A joint variant takes its parent transform and part list from the stored joints and parts. -->
  <xsl:template match="*[@Guid and JointGuid]">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()[not(self::PartList)]"/>
      <xsl:copy-of select="ext:ResolveJointVariantParentTransform(.)"/>
      <xsl:copy-of select="ext:ResolveJointVariantPartList(.)"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="*[@Guid and MaterialGroupGuid and not(JointGuid)]">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()[not(self::PartList)]"/>
      <xsl:copy-of select="ext:ResolveMaterialGroupVariantPartList(.)"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
