<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_26_01" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="26.01". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">26.01</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- A tree node whose animation lists keyframes gets new keyframe Guids. -->
  <xsl:template match="TreeNode[BaseNode/AnimationKeyframeNodeGuidList]">
    <xsl:copy-of select="ext:ReplaceKeyframeGuidsForAnimationTreeNode(BaseNode)"/>
  </xsl:template>
</xsl:stylesheet>
